/*
 * Runs a program's static Main inside the test process by reflection and keeps its exit code,
 * printed output and any exception in one ProgramRun. Console.Out and Console.Error are swapped
 * for string writers around the call and restored afterwards. The swap affects the whole process,
 * so test parallelization is turned off for the assembly.
 */
using System;
using System.IO;
using System.Reflection;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Belvovan.Tests
{
    /// <summary>Runs a program's own Main in this process and keeps what it printed.</summary>
    public class ProgramRun
    {
        public int ExitCode;
        public string Out;
        public string Error;
        public Exception Thrown;

        public static ProgramRun Main(string assemblyName, string typeName, params string[] args)
        {
            // GetType with true throws when the type is missing, so a wrong name fails at once
            // rather than giving null.
            Type program = Assembly.Load(assemblyName).GetType(typeName, true);
            MethodInfo main = program.GetMethod("Main", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            var run = new ProgramRun();
            TextWriter oldOut = Console.Out, oldError = Console.Error;
            var outWriter = new StringWriter();
            var errorWriter = new StringWriter();
            Console.SetOut(outWriter);
            Console.SetError(errorWriter);
            try
            {
                // A Main declared without parameters is invoked with null; otherwise the whole
                // string array goes in as its one argument. A void Main returns null, which is
                // recorded as exit code 0.
                object result = main.Invoke(null, main.GetParameters().Length == 0 ? null : new object[] { args });
                run.ExitCode = result is int ? (int)result : 0;
            }
            catch (TargetInvocationException e)
            {
                // Only exceptions raised inside Main are caught and unwrapped here. Failures
                // loading the assembly, type or method escape to the caller, and ExitCode then
                // stays 0.
                run.Thrown = e.InnerException;
            }
            finally
            {
                // Restored in finally, so a failing Main still leaves the console on the real
                // streams for later tests.
                Console.SetOut(oldOut);
                Console.SetError(oldError);
            }
            run.Out = outWriter.ToString();
            run.Error = errorWriter.ToString();
            return run;
        }
    }
}
