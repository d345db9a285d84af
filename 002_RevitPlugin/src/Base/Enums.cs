namespace RevitPlugin.Base
{
    public enum EnumConnectors
    {
        Ducts, Pipes, external = Ducts
    }

    public enum EnumTransactionName
    {
        transaction, Newtransaction
    }

    /// <summary>
    /// Numbered air system types for duct connectors; numbers are explicit so stored or compared
    /// values stay stable if members are reordered.
    /// </summary>
    public enum EnumConnectorsSystemType
    {
        // Summary:
        //     A supply air system type.
        Supply = 0,
        /// <summary>
        /// Inlet and Extract have no counterpart comments; they extend the numbering past Supply
        /// and Exhaust.
        /// </summary>
        Inlet = 1,
        //
        // Summary:
        //     An exhaust air system type.
        Exhaust = 2,
        Extract = 3,
        Unknown = 4,
    }

    /// <summary>
    /// Pipe system types with fixed numbers; gaps in the numbering are intentional since every
    /// value is assigned explicitly, so new members must keep existing numbers.
    /// </summary>
    public enum EnumPipeConnectorsSystemType
    {
        UndefinedSystemType = 0,
        //
        // Summary:
        //     A supply hydronic system type.
        SupplyHydronic = 7,
        //
        // Summary:
        //     A return hydronic system type.
        ReturnHydronic = 8,
        //
        // Summary:
        //     A sanitary plumbing system.
        Sanitary = 16,
        //
        // Summary:
        //     A vent plumbing system.
        Vent = 17,
        //
        // Summary:
        //     A domestic hot water plumbing system.
        DomesticHotWater = 19,
        //
        // Summary:
        //     A domestic cold water plumbing system.
        DomesticColdWater = 20,
        //
        // Summary:
        //     Another pipe system.
        OtherPipe = 22,
        //
        // Summary:
        //     A wet fire protection system.
        FireProtectWet = 23,
        //
        // Summary:
        //     A dry fire protection system.
        FireProtectDry = 24,
        //
        // Summary:
        //     A preaction fire protection system.
        FireProtectPreaction = 25,
        //
        // Summary:
        //     A fire protection system.
        FireProtectOther = 26,
        //
        // Summary:
        //     A Global system, applicable to all pipe fitting.
        Fitting = 28,
        //
        // Summary:
        //     A Global system, applicable to all pipe system type.
        Global = 29,
    }

    public enum EnumConnectorGeometryType
    {
        Rectangle, Circle, Oval
    }

    public enum ErrorTypeEnums
    {
        General, test, File, IO, Catch
    }
}
