using System;

/// <summary>
/// Enum that express the status of a license activation<br/> 
/// that occurred online.
/// </summary>
public enum ActivationStatus
{
    /// <summary>
    /// Zero is explicit, so an unset or default value reads as NotValid.
    /// </summary>
    NotValid=0,
    MaxSurpassed,
    Activated,
    NotVerified,
    Required
}
