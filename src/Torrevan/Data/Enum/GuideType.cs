/*
 * Tutorial guide kinds, numbered from zero in declaration order.
 */
namespace Torrevan.Data.Enum
{
    public enum GuideType
    {
        CreateWorkerGuide = 0,
        OpenSupplyGuide,
        MiningGuide,
        WorkerSynthesisGuide,
    }
}
