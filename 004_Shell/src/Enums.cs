/// <summary>
/// Integer-backed result and status codes. AccessResult, AccessStatus and AccessState share Ok = 0
/// and Unauthorized = 1, so a cast between them keeps the meaning by number, and an unset field of
/// any of them reads as Ok.
/// </summary>
internal enum AccessResult : int
{
    Ok = 0,
    Unauthorized = 1,
}

internal enum AccessStatus : int
{
    Ok = 0,
    Unauthorized = 1,
}

/// <summary>
/// Zero is AuthenticationFailed, so an unset value of this type reads as a failure.
/// </summary>
internal enum AuthOutcome : int
{
    AuthenticationFailed = 0,
    AuthenticationSucceeded = 1,
    ProtocolVersionMismatch = 2,
    TooManyAttempts = 3,
}

/// <summary>
/// Numbers jump from 2 to 10, from 18 to 20 and from 21 to 30, so casting a number such as 5 yields
/// an unnamed value.
/// </summary>
internal enum LoginResponseCode : int
{
    GenericError = 0,
    Accepted = 1,
    AcceptedAnonymous = 2,
    RefusedInvalidLogin = 10,
    RefusedProtocolError = 11,
    RefusedAuthenticationError = 12,
    DomainCreated = 13,
    TooManyAttempts = 14,
    DeviceRegistrationErrorMachineInBlobNotFound = 15,
    DeviceRegistrationErrorBlobAndPassedHWMismatch = 16,
    DeviceRegistrationErrorBlobAndServerMismatch = 17,
    NewerClientRequired = 18,
    ExistingHWIDAndDifferentDomainID = 20,
    UnsupportedVersion = 21,
    ExistingDomain = 30,
    ExpiredUser = 31,
    DomainInMigration = 32,
    BlobDecodeException = 33,
    PasswordNotCompliantWithStrengthPolicy = 34,
    NotFoundDomainLicenseForVPNMobile = 35,
    EmailAddressAlreadyInUse = 36,
    InvalidDomainCreationArguments = 37,
    UserMustChangePassword = 38,
    SecondFactorRequired = 39,
    MustActivateSecondFactor = 40,
    InvalidAuthenticationToken = 41,
    InvalidJWT = 42,
    ClientTypeNotSupported = 43,
    CantCreateMoreDomains = 44,
    NeedValidatedEmail = 45,
}

internal enum AccessState : int
{
    Ok = 0,
    Unauthorized = 1,
}
