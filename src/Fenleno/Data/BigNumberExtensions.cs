/*
 * Lets an int be added to or subtracted from a BigNumber as an extension call, passing both to
 * BigNumber's static Add and Subtract.
 */
namespace Fenleno.Data
{
    public static class BigNumberExtensions
    {
        public static BigNumber Add(this BigNumber value, int amount)
        {
            return BigNumber.Add(value, amount);
        }

        public static BigNumber Subtract(this BigNumber value, int amount)
        {
            return BigNumber.Subtract(value, amount);
        }
    }
}
