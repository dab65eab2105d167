/*
 * Extension methods that turn scanner and scan-order settings into the values other code needs.
 * One gives a scanner's angular field of view in degrees, and the others split a combined scan
 * order into separate mileage and ring directions. Each is a plain switch with a fallback for
 * values it does not list.
 */
namespace Talrodex.Core
{
    //扫描仪视角
    public static class ScannerScanAngle
    {
        /// <summary>
        /// Returns 300 for FARO, 290 for Leica, and 360 for ZF, Riegl and any other scanner value.
        /// </summary>
        public static double GetScanAngle(this Scanner scanner)
        {
            double scanAngle;
            switch (scanner)
            {
                case Scanner.FARO:
                    scanAngle = 300;
                    break;
                case Scanner.Leica:
                    scanAngle = 290;
                    break;
                case Scanner.ZF:
                    scanAngle = 360;
                    break;
                case Scanner.Riegl:
                    scanAngle = 360;
                    break;
                default:
                    scanAngle = 360;
                    break;
            }
            return scanAngle;
        }
    }

    /// <summary>
    /// 扫描模式全名转换为简名
    /// </summary>
    public static class ScanModeConvertToMileageOrder
    {
        /// <summary>
        /// The mileage half of the scan order picks the result, e.g. MileDescRingAsc gives Desc; a
        /// value not listed keeps the initial Asc.
        /// </summary>
        public static MileageOrder ToMileageOrder(this ScanOrder scanOrder)
        {
            MileageOrder value = MileageOrder.Asc;

            switch (scanOrder)
            {
                case ScanOrder.MileAscRingAsc:
                    value = MileageOrder.Asc;
                    break;
                case ScanOrder.MileAscRingDesc:
                    value = MileageOrder.Asc;
                    break;
                case ScanOrder.MileDescRingAsc:
                    value = MileageOrder.Desc;
                    break;
                case ScanOrder.MileDescRingDesc:
                    value = MileageOrder.Desc;
                    break;
            }
            return value;
        }

        /// <summary>
        /// Takes the ring half of the scan order, so MileDescRingAsc gives Asc; unlisted values
        /// also fall back to Asc.
        /// </summary>
        public static RingOrder ToRingOrder(this ScanOrder scanOrder)
        {
            RingOrder value = RingOrder.Asc;
            switch (scanOrder)
            {
                case ScanOrder.MileAscRingAsc:
                    value = RingOrder.Asc;
                    break;
                case ScanOrder.MileAscRingDesc:
                    value = RingOrder.Desc;
                    break;
                case ScanOrder.MileDescRingAsc:
                    value = RingOrder.Asc;
                    break;
                case ScanOrder.MileDescRingDesc:
                    value = RingOrder.Desc;
                    break;
            }
            return value;
        }
    }
}
