// Stand-in for the tracer of the ReflectionStudio report shell: writes each error to the console.
using System;

namespace ReflectionStudio.Core.Events
{
    public static class Tracer
    {
        public static void Error(string message, Exception err)
        {
            Console.Error.WriteLine(err.GetType().Name + ": " + err.Message);
            Console.Error.WriteLine(message);
        }
    }
}
