namespace VoiceHotKey.Core
{
    using global::System.Text.Json;
    using global::System.Text.Json.Serialization;
    using global::System.Text.Json.Serialization.Metadata;

    internal partial class BackendSourceGenerationContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] ProblemReportDataPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[8];

            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::VoiceHotKey.Services.ProblemReportData),
                Converter = null,
                Getter = static obj => ((global::VoiceHotKey.Services.ProblemReportData)obj).Text,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Text",
                JsonPropertyName = null,
            };
            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info0);

            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::VoiceHotKey.Services.ProblemReportData),
                Converter = null,
                Getter = static obj => ((global::VoiceHotKey.Services.ProblemReportData)obj).Phone,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Phone",
                JsonPropertyName = null,
            };
            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info1);

            var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::VoiceHotKey.Services.VoiceHotKeyService.UserDto>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::VoiceHotKey.Services.ProblemReportData),
                Converter = null,
                Getter = static obj => ((global::VoiceHotKey.Services.ProblemReportData)obj).User,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "User",
                JsonPropertyName = null,
            };
            properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::VoiceHotKey.Services.VoiceHotKeyService.UserDto>(options, info2);

            var info3 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::VoiceHotKey.Services.VoiceHotKeyService.UserLicenseDto>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::VoiceHotKey.Services.ProblemReportData),
                Converter = null,
                Getter = static obj => ((global::VoiceHotKey.Services.ProblemReportData)obj).License,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "License",
                JsonPropertyName = null,
            };
            properties[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::VoiceHotKey.Services.VoiceHotKeyService.UserLicenseDto>(options, info3);

            var info4 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::VoiceHotKey.Services.ProblemReportData),
                Converter = null,
                Getter = static obj => ((global::VoiceHotKey.Services.ProblemReportData)obj).App,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "App",
                JsonPropertyName = null,
            };
            properties[4] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info4);

            var info5 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::VoiceHotKey.Services.ProblemReportData),
                Converter = null,
                Getter = static obj => ((global::VoiceHotKey.Services.ProblemReportData)obj).DeviceId,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "DeviceId",
                JsonPropertyName = null,
            };
            properties[5] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info5);

            var info6 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::VoiceHotKey.Services.ProblemReportData),
                Converter = null,
                Getter = static obj => ((global::VoiceHotKey.Services.ProblemReportData)obj).OS,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "OS",
                JsonPropertyName = null,
            };
            properties[6] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info6);

            var info7 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::VoiceHotKey.Services.InfoData>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::VoiceHotKey.Services.ProblemReportData),
                Converter = null,
                Getter = static obj => ((global::VoiceHotKey.Services.ProblemReportData)obj).Info,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Info",
                JsonPropertyName = null,
            };
            properties[7] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::VoiceHotKey.Services.InfoData>(options, info7);

            return properties;
        }

        private void ProblemReportDataSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::VoiceHotKey.Services.ProblemReportData value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            writer.WriteString(PropName_Text, value.Text);
            writer.WriteString(PropName_Phone, value.Phone);
            writer.WritePropertyName(PropName_User);
            this.UserDtoSerializeHandler(writer, value.User);
            writer.WritePropertyName(PropName_License);
            this.UserLicenseDtoSerializeHandler(writer, value.License);
            writer.WriteString(PropName_App, value.App);
            writer.WriteString(PropName_DeviceId, value.DeviceId);
            writer.WriteString(PropName_OS, value.OS);
            writer.WritePropertyName(PropName_Info);
            this.InfoDataSerializeHandler(writer, value.Info);
            writer.WriteEndObject();
        }

        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] ProblemReportDataCtorParamInit() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
            {
                new()
                {
                    Name = "Text",
                    ParameterType = typeof(string),
                    Position = 0,
                    HasDefaultValue = false,
                    DefaultValue = null,
                },
                new()
                {
                    Name = "Phone",
                    ParameterType = typeof(string),
                    Position = 1,
                    HasDefaultValue = false,
                    DefaultValue = null,
                },
                new()
                {
                    Name = "User",
                    ParameterType = typeof(global::VoiceHotKey.Services.VoiceHotKeyService.UserDto),
                    Position = 2,
                    HasDefaultValue = false,
                    DefaultValue = null,
                },
                new()
                {
                    Name = "License",
                    ParameterType = typeof(global::VoiceHotKey.Services.VoiceHotKeyService.UserLicenseDto),
                    Position = 3,
                    HasDefaultValue = false,
                    DefaultValue = null,
                },
                new()
                {
                    Name = "App",
                    ParameterType = typeof(string),
                    Position = 4,
                    HasDefaultValue = false,
                    DefaultValue = null,
                },
                new()
                {
                    Name = "DeviceId",
                    ParameterType = typeof(string),
                    Position = 5,
                    HasDefaultValue = false,
                    DefaultValue = null,
                },
                new()
                {
                    Name = "OS",
                    ParameterType = typeof(string),
                    Position = 6,
                    HasDefaultValue = false,
                    DefaultValue = null,
                },
                new()
                {
                    Name = "Info",
                    ParameterType = typeof(global::VoiceHotKey.Services.InfoData),
                    Position = 7,
                    HasDefaultValue = false,
                    DefaultValue = null,
                }
            };

        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::VoiceHotKey.Services.ScreenInfo> ScreenInfo
        {
            get => _ScreenInfo ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::VoiceHotKey.Services.ScreenInfo>)Options.GetTypeInfo(typeof(global::VoiceHotKey.Services.ScreenInfo));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::VoiceHotKey.Services.ScreenInfo> Create_ScreenInfo(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::VoiceHotKey.Services.ScreenInfo>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::VoiceHotKey.Services.ScreenInfo> typeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::VoiceHotKey.Services.ScreenInfo>
                {
                    ObjectCreator = static () => new global::VoiceHotKey.Services.ScreenInfo(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => ScreenInfoPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    SerializeHandler = ScreenInfoSerializeHandler
                };

                typeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::VoiceHotKey.Services.ScreenInfo>(options, objectInfo);
                typeInfo.NumberHandling = default;
            }

            typeInfo.OriginatingResolver = this;
            return typeInfo;
        }

        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] ScreenInfoPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[4];

            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<int>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::VoiceHotKey.Services.ScreenInfo),
                Converter = null,
                Getter = static obj => ((global::VoiceHotKey.Services.ScreenInfo)obj).Width,
                Setter = static (obj, value) => ((global::VoiceHotKey.Services.ScreenInfo)obj).Width = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Width",
                JsonPropertyName = null,
            };
            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<int>(options, info0);

            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<int>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::VoiceHotKey.Services.ScreenInfo),
                Converter = null,
                Getter = static obj => ((global::VoiceHotKey.Services.ScreenInfo)obj).Height,
                Setter = static (obj, value) => ((global::VoiceHotKey.Services.ScreenInfo)obj).Height = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Height",
                JsonPropertyName = null,
            };
            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<int>(options, info1);

            var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::VoiceHotKey.Services.ScreenInfo),
                Converter = null,
                Getter = static obj => ((global::VoiceHotKey.Services.ScreenInfo)obj).IsPrimary,
                Setter = static (obj, value) => ((global::VoiceHotKey.Services.ScreenInfo)obj).IsPrimary = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "IsPrimary",
                JsonPropertyName = null,
            };
            properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<bool>(options, info2);

            var info3 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<double>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::VoiceHotKey.Services.ScreenInfo),
                Converter = null,
                Getter = static obj => ((global::VoiceHotKey.Services.ScreenInfo)obj).Scaling,
                Setter = static (obj, value) => ((global::VoiceHotKey.Services.ScreenInfo)obj).Scaling = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Scaling",
                JsonPropertyName = null,
            };
            properties[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<double>(options, info3);

            return properties;
        }

        private void ScreenInfoSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::VoiceHotKey.Services.ScreenInfo value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            writer.WriteNumber(PropName_Width, value.Width);
            writer.WriteNumber(PropName_Height, value.Height);
            writer.WriteBoolean(PropName_IsPrimary, value.IsPrimary);
            writer.WriteNumber(PropName_Scaling, value.Scaling);
            writer.WriteEndObject();
        }

        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::VoiceHotKey.Services.VoiceHotKeyService.AIModelsResponse> AIModelsResponse
        {
            get => _AIModelsResponse ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::VoiceHotKey.Services.VoiceHotKeyService.AIModelsResponse>)Options.GetTypeInfo(typeof(global::VoiceHotKey.Services.VoiceHotKeyService.AIModelsResponse));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::VoiceHotKey.Services.VoiceHotKeyService.AIModelsResponse> Create_AIModelsResponse(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::VoiceHotKey.Services.VoiceHotKeyService.AIModelsResponse>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::VoiceHotKey.Services.VoiceHotKeyService.AIModelsResponse> typeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::VoiceHotKey.Services.VoiceHotKeyService.AIModelsResponse>
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::VoiceHotKey.Services.VoiceHotKeyService.AIModelsResponse((global::VoiceHotKey.Settings.AIModelDto[])args[0], (global::VoiceHotKey.Settings.AILicenseDto[])args[1]),
                    PropertyMetadataInitializer = _ => AIModelsResponsePropInit(options),
                    ConstructorParameterMetadataInitializer = AIModelsResponseCtorParamInit,
                    SerializeHandler = AIModelsResponseSerializeHandler
                };

                typeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::VoiceHotKey.Services.VoiceHotKeyService.AIModelsResponse>(options, objectInfo);
                typeInfo.NumberHandling = default;
            }

            typeInfo.OriginatingResolver = this;
            return typeInfo;
        }

        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] AIModelsResponsePropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[2];

            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::VoiceHotKey.Settings.AIModelDto[]>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::VoiceHotKey.Services.VoiceHotKeyService.AIModelsResponse),
                Converter = null,
                Getter = static obj => ((global::VoiceHotKey.Services.VoiceHotKeyService.AIModelsResponse)obj).Items,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Items",
                JsonPropertyName = null,
            };
            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::VoiceHotKey.Settings.AIModelDto[]>(options, info0);

            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::VoiceHotKey.Settings.AILicenseDto[]>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::VoiceHotKey.Services.VoiceHotKeyService.AIModelsResponse),
                Converter = null,
                Getter = static obj => ((global::VoiceHotKey.Services.VoiceHotKeyService.AIModelsResponse)obj).Licenses,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Licenses",
                JsonPropertyName = null,
            };
            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::VoiceHotKey.Settings.AILicenseDto[]>(options, info1);

            return properties;
        }

        private void AIModelsResponseSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::VoiceHotKey.Services.VoiceHotKeyService.AIModelsResponse value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            writer.WritePropertyName(PropName_Items);
            this.AIModelDtoArraySerializeHandler(writer, value.Items);
            writer.WritePropertyName(PropName_Licenses);
            this.AILicenseDtoArraySerializeHandler(writer, value.Licenses);
            writer.WriteEndObject();
        }
    }
}
