/*
 * Receives the player's output at three levels: plain messages, errors and debug text.
 */
using System.Runtime.InteropServices;

namespace Syvidor.Daltavia.Stubble
{
    [ComVisible(false)]
    public interface ILog
    {
        void Message(string text);
        void Error(string text);
        void Debug(string text);
    }
}
