/*
 * Holds social sharing messages grouped by type name, each type with a URL, image paths and
 * message texts. Lookups scan the types in order and use the first one whose name matches.
 * RandomMessageOfType shuffles that type's messages and fills in ${name} macros from a dictionary.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System;

public class SocialMessages : ScriptableObject
{
    [Serializable]
    public class MessageList
    {
        public string m_messageType;
		public string m_URL;
		public string[] m_imagePaths;
        [Serializable]
        public class MultilineString
        {
            [HideInInspector]
            public string name="social";
            [Multiline(4)]
            public string m_message;
        }
        public MultilineString[] m_socialMessages;
    }

    public MessageList[] m_messageTypes;

	public string URLForType( string t )
	{
		foreach(var m_messageType in m_messageTypes)
		{
			if ( m_messageType.m_messageType == t )
			{
				return m_messageType.m_URL;
			}
		}
		return null;
	}

	public string RandomImageOfType( string t )
	{
		foreach( var m_messageType in m_messageTypes )
		{
			if ( ( m_messageType.m_messageType == t ) &&
				(m_messageType.m_imagePaths != null) &&
				(m_messageType.m_imagePaths.Length > 0))
			{
				// Random.Range with ints excludes the upper bound, so any index from 0 to Length-1
				// can be picked.
				return m_messageType.m_imagePaths[UnityEngine.Random.Range(0,m_messageType.m_imagePaths.Length)];
			}
		}
		return null;
	}

    public string RandomMessageOfType( string t,Dictionary<string,string> macros = null )
    {
        foreach( var m_messageType in m_messageTypes )
        {
            if ( m_messageType.m_messageType == t )
            {
                var randomStrings =
                    m_messageType.m_socialMessages.OrderBy( x => UnityEngine.Random.value );

                string result = null;
                foreach( var ms in randomStrings )
                {
                    // Splitting on both markers puts macro names at odd indices. For example, "You
                    // have ${count} gems" splits into "You have ", "count" and " gems". With count
                    // set to 3, they join into "You have 3 gems".
                    var portions = ms.m_message.Split( new string[]{ "${","}" }, System.StringSplitOptions.None );
                    for( int i=1; i<portions.Length; i+=2 )
                    {
                        Debug.Log( "Macro: " + portions[i] );
                        if( macros != null && macros.ContainsKey( portions[i]) && macros[portions[i]].Length > 0 )
                        {
                            portions[i] = macros[portions[i]];
                        }
                        else
                        {
                            // A macro with no non-empty value drops this message, so only fully
                            // filled messages can be returned.
                            portions = null;
                            break;
                        }
                    }
                    if( portions != null )
                    {
                        result = string.Concat( portions );
                    }
                }
                // The loop keeps going after a match, so the result is the last fully filled
                // message in the shuffled order, or null if there is none.
                return result;
            }
        }
        return null;
    }
}
