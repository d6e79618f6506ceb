/*
 * Declares a Response class that has no members or behavior.
 */
using Fiddler;

namespace QualeTor
{
    class Response
    {
        
    }
}
