using System;

namespace GALVOTIA.TrainingServer
{
    /// <summary>
    /// Reads the parameters the training server passes to the built player on its command line,
    /// as "--name value" or "--name=value".
    /// </summary>
    public static class TrainingParams
    {
        /// <summary>
        /// Returns the value given after the argument (e.g. "--debug_input"), or null when the
        /// argument is absent.
        /// </summary>
        public static string GetEnvironmentParameter(string arg)
        {
            string[] args = Environment.GetCommandLineArgs();
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == arg)
                {
                    return i + 1 < args.Length ? args[i + 1] : string.Empty;
                }

                if (args[i].StartsWith(arg + "=", StringComparison.Ordinal))
                {
                    return args[i].Substring(arg.Length + 1);
                }
            }

            return null;
        }
    }
}
