/*
 * Holds a Unity Quaternion as four SerializableFloat fields so it can be serialized, with implicit
 * conversions both ways. Each component is cast on its own and passed to the Quaternion
 * constructor in x, y, z, w order.
 */
using UnityEngine;

[System.Serializable]
public class SerializableQuaternion
{
    public SerializableFloat x, y, z, w;

    public SerializableQuaternion() { }

    #region operator overloading on SerializableQuaternion

    public static implicit operator Quaternion(SerializableQuaternion toConvertToQuaternion)
    {
        // A null source throws NullReferenceException when its fields are read.
        return new Quaternion((float)toConvertToQuaternion.x, (float)toConvertToQuaternion.y, (float)toConvertToQuaternion.z, (float)toConvertToQuaternion.w);
    }


    public static implicit operator SerializableQuaternion(Quaternion toConvertToSerializableQuaternion)
    {
        SerializableQuaternion quaternion = new SerializableQuaternion();
        quaternion.x = (SerializableFloat)toConvertToSerializableQuaternion.x;
        quaternion.y = (SerializableFloat)toConvertToSerializableQuaternion.y;
        quaternion.z = (SerializableFloat)toConvertToSerializableQuaternion.z;
        quaternion.w = (SerializableFloat)toConvertToSerializableQuaternion.w;
        return quaternion;
    }

    #endregion

}
