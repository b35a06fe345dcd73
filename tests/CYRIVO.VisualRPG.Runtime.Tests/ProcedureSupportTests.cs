/*
 * Tests dynamic program calls: ProcedureSupport binds a delegate to the entry of a program found
 * by name, fills omitted trailing Optional parameters, and looks types up in the caller and in the
 * assemblies named by the assembly-level DynamicReferenceAttribute2 attributes. ORDPGM is the
 * called program, and its Main shows whether the optional quantity arrived.
 */
using System;
using System.Reflection;
using CYRIVO.VisualRPG.Runtime;
using Xunit;

[assembly: DynamicReferenceAttribute2("CYRIVO.Stubs", 1)]
[assembly: DynamicReferenceAttribute2("CYRIVO.VisualRPG.Runtime", 0)]

namespace CYRIVO.VisualRPG.Runtime.Tests
{
    // A called program as generated code declares it: an entry whose trailing parameters are Optional<T>.
    [ProgramEntry("Main")]
    public class ORDPGM
    {
        public static string Main(string customer, ProcedureSupport.Optional<decimal> quantity)
        {
            // IsValid is false when the caller omitted the parameter.
            return customer + ":" + (quantity.IsValid ? quantity.Value.ToString() : "none");
        }
    }

    // Dynamic calls.
    public class ProcedureSupportTests
    {
        public delegate string FullCall(string customer, ProcedureSupport.Optional<decimal> quantity);
        public delegate string ShortCall(string customer);

        [Fact]
        public void BindsTheEntryWithAndWithoutTheOptionalParameters()
        {
            Assembly caller = typeof(ProcedureSupportTests).Assembly;
            // Blanks around the program name are ignored.
            var full = (FullCall)ProcedureSupport.GetProcedureDelegate(typeof(FullCall), " CYRIVO.VisualRPG.Runtime.Tests.ORDPGM ", caller);
            Assert.Equal("C1:3", full("C1", new ProcedureSupport.Optional<decimal> { Value = 3 }));

            // ShortCall lacks the trailing Optional, so Main receives a quantity that is not
            // valid.
            var padded = (ShortCall)ProcedureSupport.GetProcedureDelegate(typeof(ShortCall), "CYRIVO.VisualRPG.Runtime.Tests.ORDPGM", caller);
            Assert.Equal("C2:none", padded("C2"));
        }

        [Fact]
        public void FindsTypesThroughTheDynamicReferences()
        {
            Assembly caller = typeof(ProcedureSupportTests).Assembly;
            Assert.Equal(typeof(HelperFunctions), ProcedureSupport.FindType("CYRIVO.VisualRPG.Runtime.HelperFunctions", caller));
            Assert.Equal(typeof(CYRIVO.Runtime.DataConversions), ProcedureSupport.FindType("CYRIVO.Runtime.DataConversions", caller));
            Assert.Null(ProcedureSupport.FindType("NOSUCHPGM", caller));
        }

        [Fact]
        public void MissingProgramOrEntryIsAnError()
        {
            Assembly caller = typeof(ProcedureSupportTests).Assembly;
            // An unknown program raises a plain Exception whose message names it.
            Assert.Contains("could not find program NOSUCHPGM", Assert.Throws<Exception>(() => ProcedureSupport.GetProcedureDelegate(typeof(ShortCall), "NOSUCHPGM", caller)).Message);
            // A type without ProgramEntry has no entry to bind, even when the assembly is given by
            // name; FindEntryMethod returns null for it.
            Assert.Throws<MissingMemberException>(() => ProcedureSupport.GetProcedureDelegate(typeof(ShortCall), "CYRIVO.VisualRPG.Runtime.Tests.ProcedureSupportTests", caller.FullName));
            Assert.Null(ProcedureSupport.FindEntryMethod(typeof(ProcedureSupportTests)));
        }
    }
}
