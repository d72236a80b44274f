// Stand-in for MonoMod.RuntimeDetour's HookGen: hands the patching on to Lib.Harmony.
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;

namespace MonoMod.RuntimeDetour.HookGen
{
    public static class HookEndpointManager
    {
        private static readonly Harmony harmony = new Harmony("MonoMod.RuntimeDetour.HookGen");
        private static readonly Dictionary<MethodBase, List<Delegate>> hooksByMethod = new Dictionary<MethodBase, List<Delegate>>();

        [ThreadStatic]
        private static bool runningBody;

        // From now on a call of the method runs the hook with (orig, self); orig runs the previous
        // hook or, under the first one, the method's own body.
        public static void Add(MethodBase method, Delegate hook)
        {
            if (!hooksByMethod.TryGetValue(method, out List<Delegate> hooks))
            {
                hooksByMethod[method] = hooks = new List<Delegate>();
                harmony.Patch(method, prefix: new HarmonyMethod(typeof(HookEndpointManager).GetMethod(nameof(Prefix), BindingFlags.Static | BindingFlags.NonPublic)));
            }
            hooks.Add(hook);
        }

        // Skips the body and runs the hooks instead, unless orig asked for the body.
        private static bool Prefix(object __instance, MethodBase __originalMethod)
        {
            if (runningBody)
            {
                runningBody = false;
                return true;
            }

            Action<object> call = self =>
            {
                runningBody = true;
                __originalMethod.Invoke(self, null);
            };
            foreach (Delegate hook in hooksByMethod[__originalMethod])
            {
                Action<object> orig = call;
                call = self => hook.DynamicInvoke(orig, self);
            }
            call(__instance);
            return false;
        }
    }
}
