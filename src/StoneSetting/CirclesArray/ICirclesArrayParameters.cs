/*
 * Declares read-only diameter, distance, count and flag properties, plus SetParameters, which
 * takes another instance of the same interface.
 */
namespace MitaRex.StoneSetting.CirclesArray
{
    public interface ICirclesArrayParameters
    {
        double StpDistance { get; }
        double StartDiameter { get; }
        double EndDiam { get; }
        int StonesNumber { get; }
        bool FlipCurve { get; }
        double Distance { get; }
        bool StartEnd { get; }
        double MinDistance { get; }
        double IncDistance { get; }

        void SetParameters(ICirclesArrayParameters data);
    }

}
