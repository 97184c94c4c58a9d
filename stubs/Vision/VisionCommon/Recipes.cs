// Stand-in for the program's recipe model (VisionCommon): VisionDef down to the FOV, align, layout
// and calibration recipes, XML-serializable, each with Clone and CopyTo.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Xml.Serialization;

namespace VisionCommon
{
    [Serializable]
    public abstract class RecipeBase<T> : ICloneable where T : RecipeBase<T>
    {
        /// <summary>A deep copy, made by an XML round trip.</summary>
        public T Clone()
        {
            var serializer = new XmlSerializer(typeof(T));
            using var stream = new MemoryStream();
            serializer.Serialize(stream, this);
            stream.Position = 0;
            return (T)serializer.Deserialize(stream);
        }

        object ICloneable.Clone() => Clone();

        /// <summary>Copies every public read-write property of a deep copy of this recipe into target.</summary>
        public void CopyTo(T target)
        {
            T copy = Clone();
            foreach (var property in typeof(T).GetProperties())
            {
                if (property.CanRead && property.CanWrite && property.GetIndexParameters().Length == 0)
                {
                    property.SetValue(target, property.GetValue(copy));
                }
            }
        }
    }

    public partial class VisionDef : RecipeBase<VisionDef>
    {
        public ObservableCollection<UnitRecipe> UnitRecipes { get; set; } = new ObservableCollection<UnitRecipe>();
    }

    public partial class UnitRecipe : RecipeBase<UnitRecipe>
    {
        public eUnitId UnitId { get; set; }
        public string UnitName { get; set; }
        public ObservableCollection<SubSysRecipe> SubSysRecipes { get; set; } = new ObservableCollection<SubSysRecipe>();
        public override string ToString() => UnitName;
    }

    public partial class SubSysRecipe : RecipeBase<SubSysRecipe>
    {
        public eSubSysId SubSysId { get; set; }
        public string SubSysName { get; set; }
        public eSubSysType SubSysType { get; set; }
        public ObservableCollection<FovRecipe> FovRecipes { get; set; } = new ObservableCollection<FovRecipe>();
        public ObservableCollection<AlignRecipe> AlignRecipes { get; set; } = new ObservableCollection<AlignRecipe>();
        public InspRecipe InspRecipe { get; set; } = new InspRecipe();
        public LayoutRecipe LayoutRecipe { get; set; } = new LayoutRecipe();
        public CalRecipe CalRecipe { get; set; } = new CalRecipe();
        public CoordConvRecipe CoordConvRecipe { get; set; } = new CoordConvRecipe();
        public DirectorRecipe TeachingDirectorRecipe { get; set; } = new DirectorRecipe();
        public DirectorRecipe AlignDirectorRecipe { get; set; } = new DirectorRecipe();
        public override string ToString() => SubSysName;
    }

    public partial class FovRecipe : RecipeBase<FovRecipe>
    {
        public eFovId FovId { get; set; }
        public string FovName { get; set; }
        public CamRecipe CamRecipe { get; set; } = new CamRecipe();
        public eFovUiPos FovUiPos { get; set; }
        public eDisplayType DisplayType { get; set; } = eDisplayType.Default;
        public CalFovRecipe CalFovRecipe { get; set; } = new CalFovRecipe();
        public override string ToString() => FovName;
    }

    /// <summary>The camera a FOV looks through.</summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public partial class CamRecipe : RecipeBase<CamRecipe>
    {
        public eCamId CamId { get; set; }
    }

    public partial class AlignRecipe : RecipeBase<AlignRecipe>
    {
        public eAlignId AlignId { get; set; }
        public string AlignName { get; set; }
        public override string ToString() => AlignName;
    }

    [TypeConverter(typeof(ExpandableObjectConverter))]
    public partial class InspRecipe : RecipeBase<InspRecipe>
    {
    }

    [TypeConverter(typeof(ExpandableObjectConverter))]
    public partial class LayoutRecipe : RecipeBase<LayoutRecipe>
    {
        public CoordSystem MotorDirection { get; set; } = new CoordSystem();
        public eMoveObject MoveObjectTypeX { get; set; }
        public eMoveObject MoveObjectTypeY { get; set; }
        public bool IsAlignMotor { get; set; }
        public CoordSystem AlignMotorDirection { get; set; } = new CoordSystem();
        public eMoveObject AlignMoveObjectTypeX { get; set; }
        public eMoveObject AlignMoveObjectTypeY { get; set; }
    }

    /// <summary>The subsystem's calibration: static axes, FOV spacing and centre type.</summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public partial class CalRecipe : RecipeBase<CalRecipe>
    {
        public CoordSystem CoordSystem { get; set; } = new CoordSystem();
        public StaticPoint FovDistance { get; set; } = new StaticPoint();
        public eStaticCenterType StaticCenterType { get; set; }
    }

    /// <summary>A FOV's place in the static layout.</summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public partial class CalFovRecipe : RecipeBase<CalFovRecipe>
    {
        public eFovCoordPos FovCoordPos { get; set; }
        public StaticPoint FovCenter { get; set; } = new StaticPoint();
        public StaticPoint FovCenterOffset { get; set; } = new StaticPoint();
    }

    [TypeConverter(typeof(ExpandableObjectConverter))]
    public partial class CoordConvRecipe : RecipeBase<CoordConvRecipe>
    {
        public CoordSystem CoordSystem { get; set; } = new CoordSystem();
    }

    [TypeConverter(typeof(ExpandableObjectConverter))]
    public partial class DirectorRecipe : RecipeBase<DirectorRecipe>
    {
        public CoordSystem CoordSystem { get; set; } = new CoordSystem();
    }
}
