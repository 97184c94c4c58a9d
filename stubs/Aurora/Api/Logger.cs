// Stand-in for the host program's logger: writes each line through System.Diagnostics.Trace.
using System.Diagnostics;

namespace Aurora.Api
{
    public class Logger
    {
        readonly string _name;

        public Logger(string name)
        {
            _name = name;
        }

        public void I(string message, string function = "") => Write("I", function, message);
        public void W(string message, string function = "") => Write("W", function, message);
        public void E(string message, string function = "") => Write("E", function, message);

        public void FuncI(string message = "", string function = "") => Write("I", function, message);
        public void FuncW(string message, string function = "") => Write("W", function, message);
        public void FuncE(string message, string function = "") => Write("E", function, message);

        void Write(string level, string function, string message)
        {
            Trace.WriteLine($"{System.DateTime.Now:HH:mm:ss.fff} [{level}] {_name}{(function == "" ? "" : "." + function)}: {message}");
        }
    }
}
