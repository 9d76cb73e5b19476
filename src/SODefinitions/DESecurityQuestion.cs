/*
 * Serializable pair of a security question's text and its hint, edited in the Unity inspector.
 */
using System;

namespace SODefinitions
{
    [Serializable]
    public struct DESecurityQuestion
    {
        public string question;
        public string hint;
    }
}
