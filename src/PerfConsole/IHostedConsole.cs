/*
 * Host console abstraction that reads lines and writes text styled as prompt, output or error.
 */
namespace PerfConsole 
{
    public enum ConsoleStyle 
    {
        Prompt, 
        Out, 
        Error
    }

    public interface IHostedConsole 
    {
        string ReadLine();
        void Write(string text, ConsoleStyle style);
        void WriteLine(string text, ConsoleStyle style);
    }
}
