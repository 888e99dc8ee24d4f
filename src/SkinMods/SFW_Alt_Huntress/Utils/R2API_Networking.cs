using BepInEx;
using BepInEx.Bootstrap;
using MonoMod.Cil;
using Mono.Cecil.Cil;
using System;
using System.Reflection.Emit;
using UnityEngine;
using UnityEngine.Networking;
using RoR2;
using EnigmaticThunder.Util;
using HG;

namespace R2API.Utils
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ManualNetworkRegistrationAttribute : Attribute { }
}
