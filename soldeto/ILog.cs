/*
 * An interface whose one member, doLog, takes a string and returns nothing.
 */
namespace soldeto
{
    public interface ILog
    {
        void doLog(string s);
    }
}
