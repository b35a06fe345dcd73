using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Reflection;
using System.Diagnostics;
using System.Reflection.Emit;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace CYRIVO.VisualRPG.Runtime
{
    /// <summary>
    /// This class constains the Helper methods to simplify entry procedure and procedure calls.
    /// Most methods of the class are internal and will not be exposed.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public partial class ProcedureSupport
    {
        /// <summary>
        /// A Delegate which loads an assembly, and can be reassigned to redirect it.
        /// </summary>
        /// <param name="path">A path to Assembly or an assembly name without assembly extension.</param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public delegate Assembly AssemblyLoaderDelegate(string path);
        /// <summary>
        /// A delegate which can be used by outside program assemblies to create instances of a class.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public delegate object ClassFactoryDelegate();

        /// <summary>
        /// Holds the one manager the property accepts; it stays null until a non-null value is
        /// assigned.
        /// </summary>
        private static IActivationManager activationManager;
        /// <summary>
        /// An Activation Manager instance. Every Program will push and pop invocations onto the Activation Manager.
        /// In addition, Activation Managers manage instances of Static Activation Groups.
        /// 
        /// Debugger and Performance Analizer are expected to assign Activation Managers to this property.
        /// </summary>
        public static IActivationManager ActivationManager
        {
            get
            {
                return activationManager;
            }
            // The first non-null assignment wins, and later assignments are ignored without error.
            // Assigning null leaves the slot open for a later assignment.
            set
            {
                // we only allow one Activation manager assignment
                if (activationManager == null)
                {
                    activationManager = value;
                }
            }
        }

        /// <summary>
        /// A delegate which can be assigned. The delegate shall locate an assembly by its name. This is used by
        /// the procedure support to find calling programs in either ReflectedOnly context or ReflectedAndLoaded context.
        /// 
        /// By default, this is assigned to a delegate point at DefaultLoader function.
        /// </summary>
        public static AssemblyLoaderDelegate AssemblyLoader;

        // Mapping from assembly names to assemblies loaded in LoadAndReflect or ReflectionOnly mode.
        private static Dictionary<string, Assembly> assemblyCache = new Dictionary<string, Assembly>(StringComparer.CurrentCultureIgnoreCase);

        /// <summary>
        /// Makes sure the Monarch Program class constructor runs whether Monarch was loaded before
        /// or after this assembly. It also installs the default loader before any static member can
        /// be used, so an AssemblyLoader assigned from outside always replaces the default.
        /// </summary>
        static ProcedureSupport()
        {
            // Now that we want the Monarch.dll to initialize the assembly stuff inside it,
            // we listen to each assembly loaded into the system.
            // See if the Monarch dll is already loaded.
            var monarch = AppDomain.CurrentDomain.GetAssemblies().Where(a => a.GetName().Name.Equals("CYRIVO.Runtime.Monarch")).FirstOrDefault();
            // The match is exact and case-sensitive on the simple assembly name.
            if (monarch != null)
            {
                // Rarely, the Monarch could be loaded before the Runtime DLL.
                RuntimeHelpers.RunClassConstructor(monarch.GetType("CYRIVO.Monarch.Program").TypeHandle);
            }
            else
            {
                // The Monarch.Dll is never loaded. Then, make sure the cctor is called when it's loaded.
                AppDomain.CurrentDomain.AssemblyLoad += new AssemblyLoadEventHandler(AssemblyInitializer);
            }

            // Assign a default assembly loader.
            AssemblyLoader = DefaultLoader;
        }

        // An assembly is loaded. Determine if it's Monarch and run the cctor.
        private static void AssemblyInitializer(object sender, AssemblyLoadEventArgs args)
        {
            // Every assembly load passes through here, and all loads except the Monarch one return
            // at once.
            if (args.LoadedAssembly.GetName().Name.Equals("CYRIVO.Runtime.Monarch"))
            {
                // The handler unsubscribes only after Monarch is seen. Removing it with a new
                // delegate instance works because delegate equality compares the target and the
                // method.
                RuntimeHelpers.RunClassConstructor(args.LoadedAssembly.GetType("CYRIVO.Monarch.Program").TypeHandle);
                // We are one happy shot listener. Time to remove the event.
                AppDomain.CurrentDomain.AssemblyLoad -= new AssemblyLoadEventHandler(AssemblyInitializer);
            }
        }

        /// <summary>
        /// A default implementation of the Assembly Loader. Ideally, this should load the assembly matching the assembly only
        /// if no AssemblyResolve is subscribed for the AssemblyResolve event.
        /// </summary>
        /// <param name="assemblyName">The path to the assembly or the name of the assembly without assembly extension.</param>
        /// <returns>Loaded assembly</returns>
        public static Assembly DefaultLoader(string assemblyName)
        {
            AssemblyName resolvedName;

            // A name is treated as a file path only if it ends with .dll or .exe in any case. For
            // example, "Lib.DLL" is a path and "Lib" is a display name.
            bool isPath = assemblyName.EndsWith(".dll", true, CultureInfo.InvariantCulture) || assemblyName.EndsWith(".exe", true, CultureInfo.InvariantCulture);

            if (isPath)
            {
                // GetAssemblyName reads the identity from the file and throws if the file cannot
                // be read, before any load is attempted.
                resolvedName = AssemblyName.GetAssemblyName(assemblyName);
            }
            else
            {
                resolvedName = new AssemblyName(assemblyName);
            }

            Assembly assembly = null;
            // Load failures are swallowed so that a path can fall back to LoadFrom; a plain name
            // that fails to load yields null.
            try
            {
                assembly = Assembly.Load(resolvedName);
            }
            catch
            {
            }
            // Only path input gets the LoadFrom fallback, which loads from the given location.
            if (assembly == null && isPath)
                assembly = Assembly.LoadFrom(assemblyName);
            return assembly;
        }

        // During reflection only load, CLR will issue us a delegate for each dependency assembly, and we are 
        // supposed to provide reflection only version of the assembly.
        private static Assembly reflectionOnlyEventHandler(object sender, ResolveEventArgs args)
        {
            // The requested dependency name has binding policy applied before it is loaded into
            // the reflection-only context.
            string ownerAssembly = AppDomain.CurrentDomain.ApplyPolicy(args.Name);
            return Assembly.ReflectionOnlyLoad(ownerAssembly);
        }

        /// <summary>
        /// Find a static procedure entry method. For an exported procedure, the method has a specific name "*Entry"
        /// For extracted procedures, the class is decorated with ProgramEntryAttribute.
        /// </summary>
        public static MethodInfo FindEntryMethod(Type classType)
        {
            // Both entry method lookups ignore case and bind only public static methods.
            BindingFlags bindings = BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase;
            // Exported procedures are found by the literal name "*Entry". The attribute route is
            // used only when no such method exists.
            var method = classType.GetMethod("*Entry", bindings);
            if (method == null)
            {
                var attributeType = typeof(ProgramEntryAttribute);
                var attributes = classType.GetCustomAttributes(attributeType, false);
                // Without the attribute the method returns null, and GetProcedureDelegate turns
                // that into MissingMemberException.
                if (attributes.Length == 0)
                    return null;
                // Only the first ProgramEntryAttribute is consulted.
                var peAttribute = attributes[0] as ProgramEntryAttribute;
                method = classType.GetMethod(peAttribute.EntryProcedureName, bindings);
            }

            return method;
        }

        /// <summary>
        /// Find a type by its name using an assembly. The search is done with directed dependencies in mind. If the type is not found
        /// in this assembly, then referenced types will be searched then others referenced.
        /// </summary>
        /// <param name="typeName">A type name</param>
        /// <param name="assembly">An assembly</param>
        /// <returns></returns>
        public static Type FindType(string typeName, Assembly assembly)
        {
            // See if the assembly has the type
            Type t = assembly.GetType(typeName, false, true);
            // If found return it.
            if (t != null) 
                return t;

            // The try/finally removes the reflection-only resolver on every exit path, including
            // the early returns and exceptions.
            try
            {
                // The called program is not in this assembly. Maybe it's in another.
                // We will search for the program in the references, resolving their dependencies in the Reflection Only context
                // only while the search runs.
                var currentDomain = AppDomain.CurrentDomain;
                currentDomain.ReflectionOnlyAssemblyResolve += new ResolveEventHandler(reflectionOnlyEventHandler);

                // See if the assembly we were just loading has the type.
                t = findTypeInAssembly(typeName, currentDomain, typeName);
                // The lookup just above uses the type name as an assembly name, so a program built
                // into an assembly named after itself is found before any dynamic reference is
                // tried.
                if (t != null) 
                    return t;

                // See if we have the order of the DynamicReference attributes
                var orderedReferences = assembly.GetCustomAttributes(typeof(DynamicReferenceAttribute2), false);

                IEnumerable<string> dynamicReferenceNames;
                // Assemblies without DynamicReferenceAttribute2 fall back to
                // DynamicReferenceAttribute, searched in the order reflection returns the
                // attributes.
                if (orderedReferences == null || orderedReferences.Length == 0)
                {
                    // We may have a old assembly without the reference order. In order not to break anything,
                    // we will fall though the origina behavior.
                    var dynamicReferences = assembly.GetCustomAttributes(typeof(DynamicReferenceAttribute), false);
                    dynamicReferenceNames = new List<string>();
                    foreach (DynamicReferenceAttribute drAttribute in dynamicReferences)
                    {
                        ((List<string>)dynamicReferenceNames).Add(drAttribute.DynamicAssemblyName);
                    }
                }
                else
                {
                    // Each Index must lie in 0..Length-1. An index outside that range throws out
                    // of FindType, because this block has no catch. A duplicated index leaves a
                    // null slot, and that reference is then skipped by the inner catch.
                    string[] referenceNames = new string[orderedReferences.Length];
                    foreach (DynamicReferenceAttribute2 drAttribute in orderedReferences)
                    {
                        referenceNames[drAttribute.Index] = drAttribute.DynamicAssemblyName;
                    }
                    dynamicReferenceNames = new List<string>(referenceNames);
                }

                // Check for the program in each dynamic reference attibutes.
                foreach (var refName in dynamicReferenceNames)
                {
                    // Failures are isolated per reference, so one unloadable reference does not
                    // stop the search of the rest.
                    try
                    {
                        // If an exception is thrown, the reference is skipped.
                        t = findTypeInAssembly(typeName, currentDomain, refName);
                        if (t != null) 
                            return t;
                    }
                    catch { }
                }
            }
            finally
            {
                AppDomain.CurrentDomain.ReflectionOnlyAssemblyResolve -= new ResolveEventHandler(reflectionOnlyEventHandler);
            }
            // This is reached only when no source had the type, so the result is null.
            return t;
        }

        /// <summary>
        /// The policy-applied full name becomes the cache lookup key.
        /// </summary>
        private static Type findTypeInAssembly(string typeName, AppDomain currentDomain, string assemblyName)
        {
            var requestedName = new AssemblyName(assemblyName);
            assemblyName = currentDomain.ApplyPolicy(requestedName.FullName);
            Assembly assembly = findAssemblyInCache(assemblyName);
            if (assembly != null)
            {
                return assembly.GetType(typeName, false, true);
            }
            return null;
        }

        /// <summary>
        /// Lookups use the name as given, while entries are stored under the loaded assembly's
        /// FullName. A hit therefore needs that exact full name, compared with the current-culture
        /// ignore-case comparer; any other spelling reaches AssemblyLoader again.
        /// </summary>
        private static Assembly findAssemblyInCache(string assemblyName)
        {
            Assembly target = null;
            // Our cache has to be synchronized in case the code is called from multiple threads.
            lock (assemblyCache)
            {
                if (assemblyCache.ContainsKey(assemblyName))
                {
                    target = assemblyCache[assemblyName];
                }
                else
                {
                    // Loader exceptions are swallowed, so callers only ever see null for an
                    // assembly that cannot be loaded.
                    try
                    {
                        // AssemblyLoader runs while the cache lock is held, so loads from
                        // different threads run one at a time.
                        target = AssemblyLoader(assemblyName);
                        if (target != null)
                        {
                            // Two different requested names can resolve to the same assembly, and
                            // this guard prevents a duplicate-key exception.
                            if (!assemblyCache.ContainsKey(target.FullName))
                                assemblyCache.Add(target.FullName, target);
                        }
                    }
                    catch { }
                }
            }
            return target;
        }

        /// <summary>
        /// Given the delegate type and the interface type, creates a delegate for the procedure of the following form.
        /// delegate ReturnType Procedure(Type1 arg1, Type2 arg2, Type3 arg3), where ReturnType, Type1, Type2 and Type3 are
        /// specified by the delegate type.
        /// *Entry procedure has many optional parameters in order to support *NOPASS mode. The actual *Entry signature is
        /// ReturnType *Entry(Type1 arg1, Type2 arg2, Type3 arg3, ... TypeN, ...) where .. denotes the optional parameter types.
        /// In addition, arg4 is Optional&lt;Type4&gt; arg4
        ///               arg5 is Optional&lt;Type5&gt; 
        ///               arg6 is Optional&lt;Type6&gt; 
        /// </summary>
        /// <param name="delegateType">A delegate type</param>
        /// <param name="procedureName">A procedure name</param>
        /// <returns>A reference to the delegate</returns>
        public static Delegate GetProcedureDelegate(Type delegateType, string procedureName, Assembly callerAssembly)
        {
            // The name is trimmed before the search, for example " PGM1 " becomes "PGM1". The
            // found type's assembly FullName is then handed to the other overload.
            procedureName = procedureName.Trim();
            string typeName = procedureName; // can't Intern here because Intern looks in all app domains, and this is marked AppDomain static and only works for the current appdomain, and throws an exception

            Type procedureClassType = FindType(typeName, callerAssembly);
            if (procedureClassType != null) // if null program not found
                return GetProcedureDelegate(delegateType, procedureName, procedureClassType.Assembly.FullName);
            else
                throw new Exception("In CALLD, could not find program " + typeName + " in any of the Dynamic References.");
        }

        /// <summary>
        /// Given the delegate type and the interface type, creates a delegate for the procedure of the following form.
        /// delegate ReturnType Procedure(Type1 arg1, Type2 arg2, Type3 arg3), where ReturnType, Type1, Type2 and Type3 are
        /// specified by the delegate type.
        /// *Entry procedure has many optional parameters in order to support *NOPASS mode. The actual *Entry signature is
        /// ReturnType *Entry(Type1 arg1, Type2 arg2, Type3 arg3, ... TypeN, ...) where .. denotes the optional parameter types.
        /// In addition, arg4 is Optional&lt;Type4&gt; arg4
        ///               arg5 is Optional&lt;Type5&gt; 
        ///               arg6 is Optional&lt;Type6&gt; 
        /// </summary>
        /// <param name="delegateType">A delegate type</param>
        /// <param name="procedureName">A procedure name</param>
        /// <returns>A reference to the delegate</returns>
        public static Delegate GetProcedureDelegate(Type delegateType, string procedureName, string assemblyName)
        {
            // A null or empty name or assembly throws ArgumentException with no message.
            if (procedureName == null || procedureName.Length == 0 ||
                assemblyName == null || assemblyName.Length == 0)
            {
                throw new ArgumentException();
            }

            Assembly assembly = findAssemblyInCache(assemblyName);
            if (assembly == null)
                throw new ArgumentException("In CALLD, could not load assembly " + assemblyName);

            procedureName = procedureName.Trim();
            string typeName = procedureName; // can't Intern here because Intern looks in all app domains, and this is marked AppDomain static and only works for the current appdomain, and throws an exception

            // Type lookup ignores case; a missing type throws MissingMemberException naming both
            // the class and the assembly.
            Type procedureClassType = assembly.GetType(typeName, false, true);
            if (procedureClassType == null)
                throw new MissingMemberException("Class '" + typeName + "' not found in assembly '" + assemblyName + "'");

            MethodInfo procedureEntryMethod = FindEntryMethod(procedureClassType);
            if (procedureEntryMethod == null)
                throw new MissingMemberException(typeName, "*Entry");

            try
            {
                // Only the parameter counts are compared. Equal counts bind directly, and any
                // difference goes through the generated shim.
                int delegateArgCount = delegateType.GetMethod("Invoke").GetParameters().Length;
                int methodArgCount = procedureEntryMethod.GetParameters().Length;
                if (delegateArgCount == methodArgCount)
                {
                    return Delegate.CreateDelegate(delegateType, procedureEntryMethod);
                }
                else
                {
                    return createNewMethod(delegateType, procedureEntryMethod);
                }
            }
            catch (Exception excep)
            {
                // Every binding failure, including a delegate with more parameters than the entry
                // method, surfaces here with the original exception as InnerException.
                throw (new Exception("In CALLD, could not call " + typeName + ". Verify that the argument types match.", excep));
            }
        }

        /// <summary>
        /// The dynamic method name is this prefix followed by the delegate parameter count; for a
        /// 3-parameter delegate, "3" is appended.
        /// </summary>
        private const string delegateName = "***%NewDel_";

        /// <summary>
        /// Builds a static shim with the delegate's signature. It forwards the delegate arguments
        /// to the entry method and fills the remaining trailing parameters from locals.
        /// </summary>
        protected static Delegate createNewMethod(Type delegateType, MethodInfo method)
        {
            // Below, we try to create a new delegate that calls our called RPG program with additional missing parameters.
            //
            // - First, we perpare #methodArgCount locals with types of the Optional<T>s fo which the delegate has no arguments.
            // - Then we load the locals with data that is loaded in from the arguments passed in.
            /* - For example, suppose we have:     public void Proce1(Type arg1) 
                   and a method that corresponds is: public void Proc1(Type arg1, Optional<Type2> arg2) 
               IL_bytecode will be:
               Prepare 1 local
                   L0:  Local[0]:  ProcAssemblyName.Proc1+Optional<Type2>
               Load parameters
                   L1:  ldarg_0
               Initialize Optional&lt;Type2&gt; instance.                             
                   L2:  newobj instance void ProcAssemblyName.AssemNmue+Optional<Type2>::.ctor()
                   L3:  stloc.0
               Call the main procedure
                   L4:  ldloc.0         // passing Optional&lt;Type2&gt;
                   L5:  call Proc1
                   L6:  ret
             */
            var methodSignature = delegateType.GetMethod("Invoke");
            Type returnType = methodSignature.ReturnType;
            var delegateParams = methodSignature.GetParameters();
            Type[] delegateParamTypes = new Type[delegateParams.Length];
            for (int tlistIndex = 0; tlistIndex < delegateParams.Length; ++tlistIndex)
            {
                delegateParamTypes[tlistIndex] = delegateParams[tlistIndex].ParameterType;
            }
            Type methodClass = method.DeclaringType;
            // The method is associated with the entry method's declaring type, with visibility
            // checks kept.
            DynamicMethod dynMethod = new DynamicMethod(delegateName + delegateParams.Length.ToString(), 
                MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.Static,
                CallingConventions.Standard, returnType, delegateParamTypes, methodClass, false);

            // Fill in the body of the method
            delegateParams = method.GetParameters();
            // The entry method must have strictly more parameters than the delegate; otherwise a
            // plain Exception is thrown.
            if (delegateParams.Length <= delegateParamTypes.Length) // We only call this method when we need to add items.
                throw new Exception();
            // Example: a 3-parameter delegate and a 6-parameter entry method give 3 locals, which
            // feed parameters 3, 4 and 5.
            int newParamsCount = delegateParams.Length - delegateParamTypes.Length;
            var newParamTypes = new Type[newParamsCount];
            for (int paramIndex = 0; paramIndex < newParamsCount; ++paramIndex)
            {
                newParamTypes[paramIndex] = delegateParams[delegateParamTypes.Length + paramIndex].ParameterType;
            }
            ILGenerator dynMethodCode = dynMethod.GetILGenerator(512);
            // Prepare the locals
            LocalBuilder[] newParams = new LocalBuilder[newParamsCount];
            // Only Optional<T> locals get a fresh instance. A trailing parameter of any other type
            // receives the local's default value, which is null for reference types and zero for
            // value types.
            for (int typeIndex = 0; typeIndex < newParamTypes.Length; ++typeIndex)
            {
                Type t = newParamTypes[typeIndex];
                newParams[typeIndex] = dynMethodCode.DeclareLocal(t);
                if (t.IsGenericType)
                {
                    Type tgen = t.GetGenericTypeDefinition();
                    // Resolved by name without an assembly qualifier, which finds Optional`1
                    // because it is declared in this assembly.
                    Type optionalType = Type.GetType("CYRIVO.VisualRPG.Runtime.ProcedureSupport+Optional`1");
                    if (tgen == optionalType)
                    {
                        // Uses the implicit public parameterless constructor, so each call gets a
                        // new Optional whose IsValid is false.
                        var tConstructor = t.GetConstructor(Type.EmptyTypes);
                        dynMethodCode.Emit(OpCodes.Newobj, tConstructor);
                        dynMethodCode.Emit(OpCodes.Stloc, newParams[typeIndex]);
                    }
                }
            }

            // Pass the first args
            for (int argIndex = 0; argIndex < delegateParamTypes.Length; argIndex++)
            {
                // Delegate arguments are pushed first and the locals after them, matching the
                // entry method's parameter order.
                dynMethodCode.Emit(OpCodes.Ldarg_S, (short)argIndex);
            }
            // Pass the second args
            for (int argIndex = 0; argIndex < newParams.Length; ++argIndex)
            {
                dynMethodCode.Emit(OpCodes.Ldloc, newParams[argIndex]);
            }

            // A direct call is used, which is valid because FindEntryMethod only binds static
            // methods.
            dynMethodCode.Emit(OpCodes.Call, method);
            dynMethodCode.Emit(OpCodes.Ret);
            return dynMethod.CreateDelegate(delegateType);
        }

        /// <summary>
        /// This represents an RPG Type whose value can be assigned only once. The value will be initialized to *OMITTED at the
        /// beginning of each method call.
        /// </summary>
        /// <remarks>
        /// This is going to be used to represent RPG program optional parameters (keyword NOPASS or OMIT) and also
        /// procedure optional paraemters.
        /// </remarks>
        /// <typeparam name="T"></typeparam>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public class Omitable<T>
        {
            /// <summary>
            /// The value starts omitted. Any assignment, even default(T), clears the flag, and
            /// nothing sets it again.
            /// </summary>
            private bool isOmitted = true;
            private T value;

            /// <summary>
            /// Gets or sets the value. Setting the value marks it as not omitted.
            /// </summary>
            public T Value
            {
                get { return value;  }
                set { isOmitted = false; this.value = value; }
            }

            /// <summary>
            /// Returns true if the value is ommitted.
            /// </summary>
            public bool IsOmitted
            {
                get { return isOmitted; }
            }

            /// <summary>
            /// Returns the ToString value of the optionally omitted parameter.
            /// </summary>
            /// <returns>ToString of value if it's initialized. If not, "Omitted_Parameter"</returns>
            public override string ToString()
            {
                if (IsOmitted)
                    return "Omitted_Parameter";
                else return value.ToString();
            }
        }

        /// <summary>
        /// Represents an optional (in the sense that one doesn't have to supply it in the function call) parameter, which 
        /// could be omitted in the C# sense (by passing in NULL.)
        /// </summary>
        /// <typeparam name="T"></typeparam>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public class Optional<T>
        {
            /// <summary>
            /// Reading Value before any assignment returns default(T).
            /// </summary>
            private T value;

            // It's not enough, but may be useful for support debugging to see if it's been
            // never initialized.
            private bool isValid = false;

            /// <summary>
            /// Gets or sets the value. Setting the value marks the instance as valid.
            /// </summary>
            public T Value
            {
                get { return value; }
                // Any assignment, including null, marks the instance valid for good.
                set { isValid = true; this.value = value; }
            }

            /// <summary>
            /// Gets a value whether the instance has been referenced from the caller.
            /// It's not could as the Optional could be passed in as NULL and with an extra assignement done before the IsValid is 
            /// checked.
            /// </summary>
            public bool IsValid
            {
                get { return isValid; }
            }

            /// <summary>
            /// Returns the ToString value of the optionally omitted parameter.
            /// </summary>
            /// <returns>ToString of value if it's initialized. If not, "Parameter_Not_Passed"</returns>
            public override string ToString()
            {
                if (IsValid)
                    return value.ToString();
                else
                    return "Parameter_Not_Passed";
            }
        }

        /// <summary>
        /// Represents an Activation Manager. This is not expected to be implemented by anyone else other than the CYRIVO visual RPG runtime.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public interface IActivationManager
        {
            /// <summary>
            /// For an internal use only. Visual RPG engine will internallly use this method in order to create an instance type declared as static
            /// </summary>
            /// <param name="type">Type which must be created</param>
            /// <param name="classFactory">A static method to create an instance of the type.</param>
            /// <param name="caller">Caller object who called this <see cref="GetInstance"/></param>
            /// <param name="isNew">true if the instance is new (not re-entering)</param>
            /// <returns>Returns an existing instance</returns>
            object GetInstance(Type type, ClassFactoryDelegate classFactory, ICaller caller, out bool isNew);

            /// <summary>
            /// For an internal use only! This METHOD will be called at the RETURN RETURN opcode. One should not call this method.
            /// </summary>
            /// <param name="instance">A static procedure's instance</param>
            /// <param name="inLR">inLR flag. If the inLR flag is on, the static procedure is deleted. Otherwise, the instance is
            /// re-usable.</param>
            void DisposeInstance(object instance, char inLR);

            /// <summary>
            /// Pops an invocation from the internal invocation stack.
            /// </summary>
            void PopInvocation();
        }
    }
}
