/*
 * Callback that reports download progress: a finish flag, current and total sizes, speed, error
 * text and a caller-supplied string.
 */
namespace Fenleno.ResManagement
{
    public delegate void UpdateProgressCallback( bool isFinish, ulong nowSize, ulong totalSize, uint speed, string errorMsg, string userDefineStr );
}
