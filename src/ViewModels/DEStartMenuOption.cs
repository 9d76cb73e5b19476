/*
 * Serializable start menu entry holding one drawer GameObject.
 */
using System;
using UnityEngine;

namespace ViewModels
{
    [Serializable]
    public struct DEStartMenuOption
    {
        public GameObject drawer;
    }
}
