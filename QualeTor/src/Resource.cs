/*
 * Names the embedded QualeTor.Resource.resources (icons and images, from Resources/Resource.resx)
 * for the ResourceManager in Config.GetResourceByName.
 */
namespace QualeTor
{
    class Resource
    {
    }
}
