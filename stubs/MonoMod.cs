// Stand-in for MonoMod.RuntimeDetour's Hook (no MonoMod package is served here), for the void methods that the
// plug-in hooks. The detour itself is Lib.Harmony's: while a hook is applied, a Harmony prefix sends each call of
// the hooked method to the hook's delegate, whose first argument runs the original.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using HarmonyLib;

namespace MonoMod.RuntimeDetour
{
    public class Hook
    {
        private static readonly Harmony harmony = new Harmony("MonoMod.RuntimeDetour.Hook");
        private static readonly Dictionary<MethodBase, Hook> applied = new Dictionary<MethodBase, Hook>();
        [ThreadStatic]
        private static MethodBase runningOriginal;

        private readonly MethodBase from;
        private readonly Delegate to;
        private readonly Delegate orig;

        /// <summary>
        /// Nothing is hooked until Apply is called, unlike MonoMod, whose Hook applies itself as it
        /// is built.
        /// </summary>
        public Hook(MethodBase from, Delegate to)
        {
            this.from = from;
            this.to = to;
            // orig: a delegate of the type of the hook's first parameter, that runs the original with its arguments.
            Type origType = to.GetType().GetMethod("Invoke").GetParameters()[0].ParameterType;
            ParameterExpression[] parameters = origType.GetMethod("Invoke").GetParameters().Select(parameter => Expression.Parameter(parameter.ParameterType)).ToArray();
            Expression arguments = Expression.NewArrayInit(typeof(object), parameters.Select(parameter => Expression.Convert(parameter, typeof(object))));
            orig = Expression.Lambda(origType, Expression.Call(Expression.Constant(this), typeof(Hook).GetMethod(nameof(RunOriginal), BindingFlags.Instance | BindingFlags.NonPublic), arguments), parameters).Compile();
        }

        public void Apply()
        {
            applied[from] = this;
            harmony.Patch(from, new HarmonyMethod(typeof(Hook).GetMethod(nameof(Prefix), BindingFlags.Static | BindingFlags.NonPublic)));
        }

        public void Undo()
        {
            harmony.Unpatch(from, HarmonyPatchType.Prefix, harmony.Id);
            applied.Remove(from);
        }

        private void RunOriginal(object[] arguments)
        {
            runningOriginal = from;
            from.Invoke(from.IsStatic ? null : arguments[0], from.IsStatic ? arguments : arguments.Skip(1).ToArray());
        }

        private static bool Prefix(MethodBase __originalMethod, object __instance, object[] __args)
        {
            if (runningOriginal == __originalMethod)
            {
                runningOriginal = null;
                return true;
            }
            Hook hook = applied[__originalMethod];
            hook.to.DynamicInvoke(new object[] { hook.orig }.Concat(__originalMethod.IsStatic ? __args : new[] { __instance }.Concat(__args)).ToArray());
            return false;
        }
    }
}
