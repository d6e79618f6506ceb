/*
 * Values shared across the project: ProcessOnly names the caller of a script call that is not a
 * session (the test form's warm-up of the formatter).
 */
namespace QualeTor
{
    class General
    {
        internal enum ProcessOnly
        {
            CompilerThread
        }
    }
}
