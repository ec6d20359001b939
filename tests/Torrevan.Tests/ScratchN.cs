using System.Linq;
using Xunit;
namespace Torrevan.Tests
{
    public class ScratchN
    {
        [Fact]
        public void Boot()
        {
            GameBoot.Start();
            GameBoot.Frames(300);
            lock (GameBoot.Log) System.IO.File.WriteAllLines("/tmp/N-boot.log", GameBoot.Log);
        }
    }
}
