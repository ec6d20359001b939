/*
 * Callback type that takes no arguments and returns nothing.
 */
namespace Fenleno.ResManagement
{
    public delegate void InstallAppCallback( );
}
