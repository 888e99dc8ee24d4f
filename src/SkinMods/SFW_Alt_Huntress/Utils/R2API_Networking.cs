/*
 * Declares an empty class-only marker attribute of the same name in a second namespace; it has no
 * members.
 */
using BepInEx;
using BepInEx.Bootstrap;
using MonoMod.Cil;
using Mono.Cecil.Cil;
using System;
using System.Reflection.Emit;
using UnityEngine;
using RoR2;
using EnigmaticThunder.Util;

namespace R2API.Utils
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ManualNetworkRegistrationAttribute : Attribute { }
}
