using Fiddler;

namespace QualeTor
{
    class Resopnse
    {
        
    }
}
