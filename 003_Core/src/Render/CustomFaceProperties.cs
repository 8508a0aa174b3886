/*
 * Names the face properties a legend can show. RenderUtility reads some of them from a face's JSON
 * path and computes R-value and U-value from the construction library.
 */
namespace Core.Render
{
    public enum CustomFaceProperties
    {
        FaceType,
        BoundaryCondition,
        EnergyConstruction,

        EnergyUValue,
        EnergyRValue,
        EnergyUFactor,
        EnergySHGC,
        EnergyTSolar,
        EnergyVentCrackFlowCoefficient,
        EnergyVentCrackFlowExponent,

        RadianceModifier,
        RadianceModifierBlk,
        RadianceAverageReflectance,
        RadianceAverageTransmittance,
        RadianceAverageEmittance,
    }
}
