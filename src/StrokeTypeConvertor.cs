/*
 * Adds nothing to EnumToBoolConverter except fixing its type argument to StrokeType.
 */
namespace  Talrodex.Core
{
    /// <summary>
    /// 进车方向 
    /// </summary>
    public class StrokeTypeConvertor : EnumToBoolConverter<StrokeType>
    {
        public StrokeTypeConvertor() :base() { }
    }
}
