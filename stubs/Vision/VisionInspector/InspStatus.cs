// Stand-in for the program's inspector (VisionInspector): the status an inspection reports.
namespace VisionInspector
{
    public enum InspStatus { GOOD, NG }
}
