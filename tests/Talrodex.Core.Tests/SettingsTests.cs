/*
 * Tests the scanner and scan-order extension methods, the fields ScannerWorkStatus derives and
 * keeps through a JSON round trip, and the mileage and radius figures of
 * HorizontalCurveForRailwayClearance.
 */
using System;
using Newtonsoft.Json;
using Xunit;

namespace Talrodex.Core.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void ScanAngleAndOrdersFollowTheScannerAndScanOrder()
        {
            Assert.Equal(300, Scanner.FARO.GetScanAngle());
            Assert.Equal(290, Scanner.Leica.GetScanAngle());
            Assert.Equal(360, Scanner.HandCorrect.GetScanAngle());
            Assert.Equal(MileageOrder.Desc, ScanOrder.MileDescRingAsc.ToMileageOrder());
            Assert.Equal(RingOrder.Desc, ScanOrder.MileAscRingDesc.ToRingOrder());
            // An undefined ScanOrder value falls back to ascending mileage.
            Assert.Equal(MileageOrder.Asc, ((ScanOrder)99).ToMileageOrder());
        }

        [Fact]
        public void ScannerWorkStatusDerivesMileageOrderAndRadianStep()
        {
            var status = new ScannerWorkStatus(Scanner.ZF, ScanMode.Mobile2D_Forward, ScanOrder.MileDescRingDesc, ScanObjectCode.Circle, 0, 7200, 360);
            Assert.Equal(MileageOrder.Desc, status.MileageOrder);
            // 360° over 7200 points is 0.05° per point, given in radians.
            Assert.Equal(0.05 * Math.PI / 180, status.ScanRadInterval, 12);
            status.OriginalScanPointNumber = 0;
            // A zero point count gives a step of 0 instead of dividing by zero.
            Assert.Equal(0, status.ScanRadInterval);
            var saved = new ScannerWorkStatus(Scanner.Leica, ScanMode.Mobile3D_Rear, ScanOrder.MileDescRingAsc, ScanObjectCode.Horseshoe, 1, 7200, 360);
            // The enum fields survive a Newtonsoft JSON round trip.
            var read = JsonConvert.DeserializeObject<ScannerWorkStatus>(JsonConvert.SerializeObject(saved));
            Assert.Equal((Scanner.Leica, ScanMode.Mobile3D_Rear, ScanOrder.MileDescRingAsc, ScanObjectCode.Horseshoe), (read.ScannerType, read.ScanMode, read.ScanOrder, read.ObjectCode));
        }

        [Fact]
        public void HorizontalCurveFiguresSpanAllMileages()
        {
            var curve = new HorizontalCurveForRailwayClearance
            {
                LineStartMileage = 12500.5, LineEndMileage = 11000,
                LeftCurveStartMileage = 11200, LeftCurveEndMileage = 11400,
                RightCurveStartMileage = 11300, RightCurveEndMileage = 13999.996,
                LeftMinCurveRadius = 800, RightMinCurveRadius = 0,
            };
            // The minimum over all six mileages is the line end 11000, even though it is listed as
            // the end.
            Assert.Equal(11000, curve.MinMileage);
            // The range runs from the minimum to the maximum, and 13999.996 rounds up to
            // K14+000.00.
            Assert.Equal("K11+000.00-K14+000.00", curve.StartEndMileage);
            // The total adds the line span 1500.5, the left curve 200 and the right curve
            // 2699.996.
            Assert.Equal(1500.5 + 200 + 2699.996, curve.TotalMileage, 6);
            // A radius of 0 is ignored, and so is a negative one below; with no positive radius
            // the result is NaN.
            Assert.Equal(800, curve.MinRadius);
            curve.RightMinCurveRadius = 600;
            Assert.Equal(600, curve.MinRadius);
            curve.LeftMinCurveRadius = -1;
            Assert.Equal(600, curve.MinRadius);
            curve.RightMinCurveRadius = 0;
            Assert.True(double.IsNaN(curve.MinRadius));
        }
    }
}
