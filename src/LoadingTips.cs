/*
 * Asset holding a plain array of tip strings.
 */
using UnityEngine;

public class LoadingTips : ScriptableObject
{
    public string[] m_tips;
}
