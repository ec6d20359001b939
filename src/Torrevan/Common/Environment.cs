/*
 * Deployment environments: Develop (zero, the default), QA and Publish.
 */
namespace Torrevan.Common
{
    public enum Environment
    {
        Develop = 0,
        QA,
        Publish
    }
}
