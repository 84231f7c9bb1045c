// Stand-in for HarmonyX's one extra over Lib.Harmony: prefixes with ref bool __runOriginal.
using System;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;

namespace HarmonyLib
{
    public static class RunOriginalPatcher
    {
        private static ModuleBuilder module;
        private static int count;

        /// <summary>Applies every [HarmonyPatch] class of the assembly with Lib.Harmony; a prefix taking
        /// ref bool __runOriginal is handed over as a generated wrapper that returns the flag.</summary>
        public static void PatchAll(Harmony harmony, Assembly assembly)
        {
            foreach (var type in AccessTools.GetTypesFromAssembly(assembly).Where(t => t.IsDefined(typeof(HarmonyPatch), false)))
            {
                foreach (var m in type.GetMethods(AccessTools.allDeclared).Where(m => m.IsStatic))
                {
                    // Harmony's own PatchAll also applies finalizers and TargetMethod hooks; here
                    // a method counts only by a prefix, postfix or transpiler attribute or by one
                    // of those three names.
                    var kind = m.IsDefined(typeof(HarmonyPrefix)) || m.Name == "Prefix" ? 0
                        : m.IsDefined(typeof(HarmonyPostfix)) || m.Name == "Postfix" ? 1
                        : m.IsDefined(typeof(HarmonyTranspiler)) || m.Name == "Transpiler" ? 2 : -1;
                    if (kind < 0)
                    {
                        continue;
                    }
                    var info = HarmonyMethodExtensions.GetMergedFromType(type).Merge(HarmonyMethod.Merge(HarmonyMethodExtensions.GetFromMethod(m)));
                    // The MethodType in [HarmonyPatch] is ignored and only plain methods are
                    // looked up, where Harmony can also patch constructors and property getters or
                    // setters.
                    var original = AccessTools.Method(info.declaringType, info.methodName, info.argumentTypes)
                        ?? throw new InvalidOperationException($"{type}.{m.Name}: {info.declaringType}.{info.methodName} not found");
                    var runOriginal = Array.FindIndex(m.GetParameters(), p => p.Name == "__runOriginal" && p.ParameterType.IsByRef);
                    var patch = new HarmonyMethod(kind == 0 && runOriginal >= 0 ? Wrap(m, runOriginal) : m, info.priority, info.before, info.after, info.debug);
                    harmony.Patch(original, kind == 0 ? patch : null, kind == 1 ? patch : null, kind == 2 ? patch : null);
                }
            }
        }

        // static bool W(<same parameters, bool __runOriginal>) { var run = __runOriginal; prefix(..., ref run, ...); return run; }
        private static MethodInfo Wrap(MethodInfo prefix, int runOriginal)
        {
            module ??= AssemblyBuilder.DefineDynamicAssembly(new AssemblyName("RunOriginalWrappers"), AssemblyBuilderAccess.Run).DefineDynamicModule("Wrappers");
            var ps = prefix.GetParameters();
            var types = ps.Select(p => p.ParameterType).ToArray();
            var tb = module.DefineType($"W{++count}_{prefix.DeclaringType.Name}_{prefix.Name}", TypeAttributes.Public | TypeAttributes.Abstract | TypeAttributes.Sealed);
            var mb = tb.DefineMethod(prefix.Name, MethodAttributes.Public | MethodAttributes.Static, typeof(bool),
                types.Select((t, i) => i == runOriginal ? typeof(bool) : t).ToArray());
            var il = mb.GetILGenerator();
            var run = il.DeclareLocal(typeof(bool));
            il.Emit(OpCodes.Ldarg, (short)runOriginal);
            il.Emit(OpCodes.Stloc, run);
            for (var i = 0; i < ps.Length; i++)
            {
                mb.DefineParameter(i + 1, ParameterAttributes.None, ps[i].Name);
                if (i == runOriginal) il.Emit(OpCodes.Ldloca, run);
                else il.Emit(OpCodes.Ldarg, (short)i);
            }
            // The real prefix is usually private, so a plain call would throw MethodAccessException.
            il.Emit(OpCodes.Ldc_I8, (long)prefix.MethodHandle.GetFunctionPointer());
            il.Emit(OpCodes.Conv_I);
            il.EmitCalli(OpCodes.Calli, CallingConventions.Standard, prefix.ReturnType, types, null);
            if (prefix.ReturnType != typeof(void)) il.Emit(OpCodes.Pop);
            il.Emit(OpCodes.Ldloc, run);
            il.Emit(OpCodes.Ret);
            return tb.CreateType().GetMethod(prefix.Name);
        }
    }
}
