/*
 * Stores a Unity Vector3 as three SerializableFloat fields and converts implicitly to and from
 * Vector3 one component at a time.
 */
using UnityEngine;

[System.Serializable]
public class SerializableVector3
{
    public SerializableFloat x, y, z;
    public SerializableVector3() { }

    #region operator overloading on SerializableVector3

    public static implicit operator Vector3(SerializableVector3 toConvertToVector)
    {
        // A null source throws NullReferenceException when its fields are read.
        return new Vector3((float)toConvertToVector.x, (float)toConvertToVector.y, (float)toConvertToVector.z);
    }

    public static implicit operator SerializableVector3(Vector3 toConvertToSerializableVector3)
    {
        // Each call builds a new holder, so later changes to it never reach the Vector3.
        SerializableVector3 vector = new SerializableVector3();
        vector.x = (SerializableFloat)toConvertToSerializableVector3.x;
        vector.y = (SerializableFloat)toConvertToSerializableVector3.y;
        vector.z = (SerializableFloat)toConvertToSerializableVector3.z;
        return vector;
    }


    #endregion


}
