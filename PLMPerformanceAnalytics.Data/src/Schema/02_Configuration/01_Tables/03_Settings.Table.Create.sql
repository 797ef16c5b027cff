-- Serialized settings by name, instance and measurement profile (SettingsRepository).
IF OBJECT_ID(N'[Configuration].[Settings]', N'U') IS NULL
CREATE TABLE [Configuration].[Settings] (
    [SettingName]          NVARCHAR(200)    NOT NULL,
    [InstanceName]         NVARCHAR(200)    NOT NULL,
    [MeasurementProfileId] UNIQUEIDENTIFIER NOT NULL,
    [SerializedSetting]    NVARCHAR(MAX)    NULL,
    CONSTRAINT [PK_Settings] PRIMARY KEY ([SettingName], [InstanceName], [MeasurementProfileId])
);
