/*
 * Holds the designer-authored list of security questions as a single asset.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SODefinitions
{
    [CreateAssetMenu(fileName = "DESecurityQuestions", menuName = "DEFile/DESecurityQuestions", order = 1)]
    public class DESecurityQuestions : ScriptableObject
    {
        [SerializeField] private List<DESecurityQuestion> securityQuestions;
        /// <summary>
        /// Returns the serialized list itself rather than a copy, so any change a caller makes
        /// alters the asset's list.
        /// </summary>
        public List<DESecurityQuestion> SecurityQuestions => securityQuestions;
    }
}
