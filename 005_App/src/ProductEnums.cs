/// <summary>
/// Product models are stored as ushort codes, with 0 as Undefined and the other codes
/// non-consecutive. RestartState holds three restart stages.
/// </summary>
public enum ProductModel : ushort {
    Undefined = 0,
    HMI50 = 1039,
    RT50_WebPanel = 1041,
    LP50_Visu = 1043,
    LP50_Uniqo = 1038,
    RK2X = 1037,
    RM2X = 1046,
    DM2X = 1047,
    HMI55 = 1049,
    CMEE1_1756 = 1052,
    HMI80 = 1051,
    HMI60 = 1054,
}

public enum RestartState : int {
    Ok = 0,
    NeedsToBeRestarted = 1,
    Restarting = 2,
}
