// Stand-in for AspenTech.ColumnAnalysis.UserInterfaces.Controls.Trays (the tray geometry model of the column
// analysis diagram controls): a plain stand-in holding the variables the widgets read and fill.
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace AspenTech.ColumnAnalysis.UserInterfaces.Controls.Trays
{
    public class LengthVariable
    {
        public LengthVariable(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
        public double? Value { get; set; }
        public string Units { get; set; }
        public bool IsDefaultValued { get; set; }
        public bool IsReadOnly { get; set; }
    }

    public class StringVariable
    {
        public StringVariable(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
        public string Value { get; set; }
        public bool IsDefaultValued { get; set; }
        public bool IsReadOnly { get; set; }
    }

    public class SubPropertyChangedEventArgs : PropertyChangedEventArgs
    {
        public SubPropertyChangedEventArgs(string propertyName, string subPropertyName) : base(propertyName)
        {
            SubPropertyName = subPropertyName;
        }

        public string SubPropertyName { get; private set; }
    }

    public class PicketedFenceSweptBackWeir
    {
        public enum SweptBackWeirViewTypeEnum
        {
            Sulcol,
            KG_Tower,
            Fri
        }
    }

    public class TrayGeometryData
    {
        public TrayGeometryData()
        {
            A = new LengthVariable("A");
            S = new LengthVariable("S");
            B = new LengthVariable("B");
            SweptBackWeir = new LengthVariable("SweptBackWeir");
            ParallelChordSegment = new LengthVariable("ParallelChordSegment");
            SweptBackWeirChord = new LengthVariable("SweptBackWeirChord");
            AngledChordSegment = new LengthVariable("AngledChordSegment");
            HoleDiameter = new LengthVariable("HoleDiameter");
            Diameter = new LengthVariable("Diameter");
            TraySpacing = new LengthVariable("TraySpacing");
            SideDowncomerTopWidth = new LengthVariable("SideDowncomerTopWidth");
            SideDowncomerBottomWidth = new LengthVariable("SideDowncomerBottomWidth");
            CenterDowncomerTopWidth = new LengthVariable("CenterDowncomerTopWidth");
            CenterDowncomerBottomWidth = new LengthVariable("CenterDowncomerBottomWidth");
            CenterWeirLength = new LengthVariable("CenterWeirLength");
            OffCenterDowncomerTopWidth = new LengthVariable("OffCenterDowncomerTopWidth");
            OffCenterDowncomerBottomWidth = new LengthVariable("OffCenterDowncomerBottomWidth");
            OffCenterInsideWeirLength = new LengthVariable("OffCenterInsideWeirLength");
            OffCenterOutsideWeirLength = new LengthVariable("OffCenterOutsideWeirLength");
            OffCenterDowncomerLocation = new LengthVariable("OffCenterDowncomerLocation");
            SideWeirLength = new LengthVariable("SideWeirLength");
            SideWeirHeight = new LengthVariable("SideWeirHeight");
            SideDowncomerClearance = new LengthVariable("SideDowncomerClearance");
            SweptBackWeirDepth = new LengthVariable("SweptBackWeirDepth");
            SweptBackWeirLength = new LengthVariable("SweptBackWeirLength");
            DowncomerEndGap = new LengthVariable("DowncomerEndGap");
            DowncomerWidth = new LengthVariable("DowncomerWidth");
            ExitDowncomerArea = new LengthVariable("ExitDowncomerArea");
            TotalDowncomerHeight = new LengthVariable("TotalDowncomerHeight");
            DowncomerSpacing = new LengthVariable("DowncomerSpacing");
            ValveLift = new StringVariable("ValveLift");
            CapDiameter = new StringVariable("CapDiameter");
            SkirtHeight = new StringVariable("SkirtHeight");
            ValveMaterial = new StringVariable("ValveMaterial");
            ValveThickness = new StringVariable("ValveThickness");
        }

        public event EventHandler<SubPropertyChangedEventArgs> SubPropertyChanged;

        public IList<string> UnitsSource { get; set; }
        public int DowncomerCount { get; set; }

        public LengthVariable A { get; private set; }
        public LengthVariable S { get; private set; }
        public LengthVariable B { get; private set; }
        public LengthVariable SweptBackWeir { get; private set; }
        public LengthVariable ParallelChordSegment { get; private set; }
        public LengthVariable SweptBackWeirChord { get; private set; }
        public LengthVariable AngledChordSegment { get; private set; }
        public LengthVariable HoleDiameter { get; private set; }
        public LengthVariable Diameter { get; private set; }
        public LengthVariable TraySpacing { get; private set; }
        public LengthVariable SideDowncomerTopWidth { get; private set; }
        public LengthVariable SideDowncomerBottomWidth { get; private set; }
        public LengthVariable CenterDowncomerTopWidth { get; private set; }
        public LengthVariable CenterDowncomerBottomWidth { get; private set; }
        public LengthVariable CenterWeirLength { get; private set; }
        public LengthVariable OffCenterDowncomerTopWidth { get; private set; }
        public LengthVariable OffCenterDowncomerBottomWidth { get; private set; }
        public LengthVariable OffCenterInsideWeirLength { get; private set; }
        public LengthVariable OffCenterOutsideWeirLength { get; private set; }
        public LengthVariable OffCenterDowncomerLocation { get; private set; }
        public LengthVariable SideWeirLength { get; private set; }
        public LengthVariable SideWeirHeight { get; private set; }
        public LengthVariable SideDowncomerClearance { get; private set; }
        public LengthVariable SweptBackWeirDepth { get; private set; }
        public LengthVariable SweptBackWeirLength { get; private set; }
        public LengthVariable DowncomerEndGap { get; private set; }
        public LengthVariable DowncomerWidth { get; private set; }
        public LengthVariable ExitDowncomerArea { get; private set; }
        public LengthVariable TotalDowncomerHeight { get; private set; }
        public LengthVariable DowncomerSpacing { get; private set; }

        public StringVariable ValveLift { get; private set; }
        public StringVariable CapDiameter { get; private set; }
        public StringVariable SkirtHeight { get; private set; }
        public StringVariable ValveMaterial { get; private set; }
        public StringVariable ValveThickness { get; private set; }

        public List<string> ValveLifts { get; set; }
        public List<string> CapDiameters { get; set; }
        public List<string> SkirtHeights { get; set; }
        public List<string> ValveMaterials { get; set; }
        public List<string> ValveThicknesses { get; set; }
    }
}
