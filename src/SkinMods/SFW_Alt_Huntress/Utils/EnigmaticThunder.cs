/*
 * Declares an empty marker attribute that can be applied only to classes.
 */
using System;
using System.Reflection.Emit;
using BepInEx;
using BepInEx.Bootstrap;
using RoR2;
using UnityEngine;

namespace EnigmaticThunder.Util
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ManualNetworkRegistrationAttribute : Attribute { }
}
