// Stand-in for I2.Loc (I2 Localization): LanguageSourceData, only named as a property type by the code.
namespace I2.Loc
{
    public class LanguageSourceData { }
}
