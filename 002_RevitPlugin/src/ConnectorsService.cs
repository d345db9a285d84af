/*
 * Translates the plugin's connector geometry and system enums into Revit's ConnectorProfileType,
 * DuctSystemType and PipeSystemType values through three static lookups.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using RevitPlugin.Base;

namespace RevitPlugin
{
    public class ConnectorsService
    {
        static internal ConnectorProfileType GetConnectorProfileType(EnumConnectorGeometryType connectorGeometryType)
        {
            // Only Circle gives a round profile; every other geometry type is treated as
            // rectangular.
            if (connectorGeometryType == EnumConnectorGeometryType.Circle)
                return ConnectorProfileType.Round;
            else
                return ConnectorProfileType.Rectangular;
        }

        static internal DuctSystemType GetDuctSystemType(EnumConnectorsSystemType connectorsSystemType)
        {
            // Exhaust and Extract both map to ExhaustAir, Inlet and Unknown both map to SupplyAir,
            // and any other member falls through to Fitting.
            if (connectorsSystemType == EnumConnectorsSystemType.Exhaust)
                return DuctSystemType.ExhaustAir;
            if (connectorsSystemType == EnumConnectorsSystemType.Extract)
                return DuctSystemType.ExhaustAir;
            if (connectorsSystemType == EnumConnectorsSystemType.Inlet)
                return DuctSystemType.SupplyAir;
            if (connectorsSystemType == EnumConnectorsSystemType.Unknown)
                return DuctSystemType.SupplyAir;
            else
                return DuctSystemType.Fitting;
        }

        static internal PipeSystemType GetPipeSystemType(EnumPipeConnectorsSystemType connectorsSystemType)
        {
            // The cast maps by underlying integer value, so each EnumPipeConnectorsSystemType
            // member becomes the PipeSystemType with the same number.
            return (PipeSystemType)connectorsSystemType;
        }
    }
}
