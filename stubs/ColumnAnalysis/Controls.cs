// Stand-in for AspenTech.ColumnAnalysis.UserInterfaces.Controls (the column analysis diagram controls): a
// plain stand-in. The diagrams are WPF controls that hold what the widgets give them; they draw nothing.
using System.Collections.Generic;
using System.Windows.Controls;

namespace AspenTech.ColumnAnalysis.UserInterfaces.Controls
{
    public class StagePeriod
    {
        public string Name { get; set; }
        public int StartIndex { get; set; }
        public int EndIndex { get; set; }
        public double Diameter { get; set; }
    }

    public class PumparoundStageInfo
    {
        public string PumparoundName { get; set; }
        public int DrawStage { get; set; }
        public int ReturnStage { get; set; }
    }

    public class ColumnSectioningDiagram : Control
    {
        private readonly List<StagePeriod> _sections = new List<StagePeriod>();
        private readonly List<int> _feedStages = new List<int>();
        private readonly List<int> _productStages = new List<int>();
        private readonly Dictionary<int, List<string>> _feedStageStreamsMap = new Dictionary<int, List<string>>();
        private readonly Dictionary<int, List<string>> _productStageStreamsMap = new Dictionary<int, List<string>>();
        private readonly List<PumparoundStageInfo> _pumparoundStages = new List<PumparoundStageInfo>();

        public int TotalStages { get; set; }
        public bool HasReboiler { get; set; }
        public bool HasCondenser { get; set; }
        public bool IsTopDownOrdering { get; set; }
        public ICollection<StagePeriod> Sections { get { return _sections; } }
        public IList<int> FeedStages { get { return _feedStages; } }
        public IList<int> ProductStages { get { return _productStages; } }
        public IDictionary<int, List<string>> FeedStageStreamsMap { get { return _feedStageStreamsMap; } }
        public IDictionary<int, List<string>> ProductStageStreamsMap { get { return _productStageStreamsMap; } }
        public ICollection<PumparoundStageInfo> PumparoundStages { get { return _pumparoundStages; } }
    }

    public class TrayDiagram : Control
    {
        public Trays.TrayGeometryData GeometryData { get; set; }
        public int PassesCount { get; set; }
        public bool IsWeirSweptBack { get; set; }
        public bool IsMDTray { get; set; }
    }

    public class SweptBackWeirDiagram : Control
    {
        public Trays.TrayGeometryData GeometryData { get; set; }
        public Trays.PicketedFenceSweptBackWeir.SweptBackWeirViewTypeEnum SweptBackWeirViewType { get; set; }
    }

    public class TrayTypes
    {
        public enum TrayTypeEnum
        {
            Conventional,
            FixedValve,
            MVG,
            TWinSet,
            SulzerSulzerSingle,
            MDGlitschDualFlow,
            PicketedFence
        }
    }

    public class TrayTypeDiagram : Control
    {
        public Trays.TrayGeometryData GeometryData { get; set; }
        public TrayTypes.TrayTypeEnum TrayType { get; set; }
    }
}
