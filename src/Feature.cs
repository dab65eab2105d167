/*
 * Plain data record for one feature: identity, source file index, start, middle and end mileage,
 * category, type and name labels, a description and a bounding rectangle; it has no behaviour.
 */
using System;
using System.Windows;

namespace Talrodex.Core
{
    /// <summary>
    /// 特征对象
    /// </summary>
    public class Feature
    {
        public Guid Guid { get; set; }
        public int FileIndex { get; set; }
        public double StartMileage { get; set; }
        public double Mileage { get; set; }
        public double EndMileage { get; set; }
        public int FeatureId { get; set; }
        public string FeatureCategory { get; set; }
        public string FeatureType { get; set; }
        public string FeatureName { get; set; }
        public string Description { get; set; }
        public Rect Rectangle { get; set; }
    }
}
