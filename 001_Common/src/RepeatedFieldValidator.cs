/*
 * Writes a list of setting values, each with the type at the same index, into an XML settings file
 * through HostList.SetXmlSettings. It stops at the first write that reports failure. Failures and
 * exceptions both return ErrorResult; a full pass returns SuccessResult.
 */
using Microsoft.Extensions.Logging;
using System;

public sealed class RepeatedFieldValidator : HandlerBase<ProductKey>
{
    private readonly ILogger<RepeatedFieldValidator> logger;
    private readonly HostList windowsService;

    public RepeatedFieldValidator(ILogger<RepeatedFieldValidator> logger, HostList windowsService)
    {
        this.logger = logger;
        this.windowsService = windowsService;
    }

    public CommandResult Validate(ProductKey args)
    {
        var settingValues = args.SettingValues;
        try
        {
            string settingsFilename = args.SettingsFilename;
            // SettingsTypes is read at the same index as SettingValues. If it is shorter, the
            // index throws and the catch returns ErrorResult. Writes made before a failure are not
            // undone here. An empty list succeeds.
            for (int i = 0; i < settingValues.Count; i++)
            {
                if (!windowsService.SetXmlSettings(settingValues[i], args.SettingsTypes[i], settingsFilename))
                {
                    logger.LogError("XmlSettingsSetup failed for: {a} ({b}) in {c}", settingValues[i], args.SettingsTypes[i], settingsFilename);
                    return new ErrorResult();
                }
            }
            logger.LogInformation("XmlSettingsSetup: {a}, {b}", settingValues, settingsFilename);
            return new SuccessResult();
        }
        catch (Exception e)
        {
            logger.LogError(e, "XmlSettingsSetup: {a}, {b}", settingValues, args.SettingsFilename);
            return new ErrorResult();
        }
    }
}
