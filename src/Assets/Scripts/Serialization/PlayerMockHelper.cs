using UnityEngine;
namespace Assets.Scripts.Serialization
{
	/// <summary>
	/// This class exists only as a placeholder.
	/// It previously was the class that the UnityPlayerMock MonoBehaviour class
	/// inherited from.  We switched the MonoBehaviour class to inherit from
	/// this ScriptableObject class.   Its name must stay the same in order to
	/// match the association between the .cs and .meta file.
	/// </summary>
	public class PlayerMockHelper : ScriptableObject
	{ /// <summary>
		/// There is no functionality in this class.   It only exists in order to ensure
		/// that the association between the .cs and its .meta file is not broken.
		/// </summary>
		public PlayerVO player;
	}
}
