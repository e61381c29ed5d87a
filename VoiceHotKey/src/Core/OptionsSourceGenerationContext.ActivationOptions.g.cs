namespace VoiceHotKey.Core
{
    using System;
    using System.Collections.Generic;
    using System.Text.Json;
    using System.Text.Json.Serialization;
    using System.Text.Json.Serialization.Metadata;
    using VoiceHotKey.Settings;
    
    internal partial class OptionsSourceGenerationContext : System.Text.Json.Serialization.JsonSerializerContext, System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        /// <summary>
        /// Writes an AccountOptions object straight to the writer. Token and Phone go through
        /// WriteString, so a null string comes out as a JSON null rather than being skipped.
        /// License and User are written by their own handlers, which write a bare null when the
        /// value is null.
        /// </summary>
        private void AccountOptionsSerializeHandler(System.Text.Json.Utf8JsonWriter writer, global::VoiceHotKey.Settings.AccountOptions? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            writer.WriteString(PropName_Token, value.Token);
            writer.WritePropertyName(PropName_License);
            UserLicenseDtoSerializeHandler(writer, value.License);
            writer.WritePropertyName(PropName_User);
            UserDtoSerializeHandler(writer, value.User);
            writer.WritePropertyName(PropName_TrialLicenseExpireSoonTimestamp);
            // Going through the NullableDateTime type info writes a missing timestamp as JSON
            // null. It also means any DateTime converter registered on the options is honoured.
            global::System.Text.Json.JsonSerializer.Serialize(writer, value.TrialLicenseExpireSoonTimestamp, NullableDateTime);
            writer.WriteString(PropName_Phone, value.Phone);
            writer.WriteEndObject();
        }

        /// <summary>
        /// Resolved through Options rather than built directly, so a converter registered at
        /// runtime still takes effect. The result is cached after the first access.
        /// </summary>
        public JsonTypeInfo<global::VoiceHotKey.Settings.ActivationOptions> ActivationOptions
        {
            get => _ActivationOptions ??= (JsonTypeInfo<global::VoiceHotKey.Settings.ActivationOptions>)Options.GetTypeInfo(typeof(global::VoiceHotKey.Settings.ActivationOptions));
        }

        /// <summary>
        /// Builds the metadata for ActivationOptions. If the options carry a custom converter for
        /// this type, that converter's info is used as is and none of the property setup below
        /// runs.
        /// </summary>
        private JsonTypeInfo<global::VoiceHotKey.Settings.ActivationOptions> Create_ActivationOptions(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::VoiceHotKey.Settings.ActivationOptions>(options, out JsonTypeInfo<global::VoiceHotKey.Settings.ActivationOptions> jsonTypeInfo))
            {
                var objectInfo = new JsonObjectInfoValues<global::VoiceHotKey.Settings.ActivationOptions>
                {
                    // Reading needs a public parameterless constructor, because every property is
                    // filled through its setter after the object exists.
                    ObjectCreator = static () => new global::VoiceHotKey.Settings.ActivationOptions(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => ActivationOptionsPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    SerializeHandler = ActivationOptionsSerializeHandler
                };
                
                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<global::VoiceHotKey.Settings.ActivationOptions>(options, objectInfo);
                // Null leaves number handling to whatever the shared options specify, so Version
                // follows the options-level setting.
                jsonTypeInfo.NumberHandling = null;
            }
            
            // Set on both paths so the info always reports this context as its resolver, even when
            // it came from a runtime converter.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        
        /// <summary>
        /// Describes the seven ActivationOptions properties used when reading. The array size must
        /// match the number of entries filled below. This list and
        /// ActivationOptionsSerializeHandler describe the same shape and must be changed together,
        /// since the handler writes names and values without consulting this metadata.
        /// </summary>
        private static JsonPropertyInfo[] ActivationOptionsPropInit(JsonSerializerOptions options)
        {
            var properties = new JsonPropertyInfo[7];
            
            var info0 = new JsonPropertyInfoValues<int>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::VoiceHotKey.Settings.ActivationOptions),
                Converter = null,
                Getter = static obj => ((global::VoiceHotKey.Settings.ActivationOptions)obj).Version,
                Setter = static (obj, value) => ((global::VoiceHotKey.Settings.ActivationOptions)obj).Version = value,
                IgnoreCondition = null,
                NumberHandling = null,
                PropertyName = "Version",
                JsonPropertyName = null
            };
            properties[0] = JsonMetadataServices.CreatePropertyInfo(options, info0);
            
            // HotKeys is nullable. A JSON null or an absent property leaves it null, or at
            // whatever the constructor set.
            var info1 = new JsonPropertyInfoValues<global::System.Collections.Generic.List<global::VoiceHotKey.Settings.HotKeyRecord>?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::VoiceHotKey.Settings.ActivationOptions),
                Converter = null,
                Getter = static obj => ((global::VoiceHotKey.Settings.ActivationOptions)obj).HotKeys,
                Setter = static (obj, value) => ((global::VoiceHotKey.Settings.ActivationOptions)obj).HotKeys = value,
                IgnoreCondition = null,
                NumberHandling = null,
                PropertyName = "HotKeys",
                JsonPropertyName = null
            };
            properties[1] = JsonMetadataServices.CreatePropertyInfo(options, info1);
            
            var info2 = new JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::VoiceHotKey.Settings.ActivationOptions),
                Converter = null,
                Getter = static obj => ((global::VoiceHotKey.Settings.ActivationOptions)obj).LogKeys,
                Setter = static (obj, value) => ((global::VoiceHotKey.Settings.ActivationOptions)obj).LogKeys = value,
                IgnoreCondition = null,
                NumberHandling = null,
                PropertyName = "LogKeys",
                JsonPropertyName = null
            };
            properties[2] = JsonMetadataServices.CreatePropertyInfo(options, info2);
            
            var info3 = new JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::VoiceHotKey.Settings.ActivationOptions),
                Converter = null,
                Getter = static obj => ((global::VoiceHotKey.Settings.ActivationOptions)obj).LogMouse,
                Setter = static (obj, value) => ((global::VoiceHotKey.Settings.ActivationOptions)obj).LogMouse = value,
                IgnoreCondition = null,
                NumberHandling = null,
                PropertyName = "LogMouse",
                JsonPropertyName = null
            };
            properties[3] = JsonMetadataServices.CreatePropertyInfo(options, info3);
            
            // The two tracking-consent flags are bool? so that "not yet asked" (null) stays
            // distinct from an explicit false. The JSON null form must survive a round trip.
            var info4 = new JsonPropertyInfoValues<bool?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::VoiceHotKey.Settings.ActivationOptions),
                Converter = null,
                Getter = static obj => ((global::VoiceHotKey.Settings.ActivationOptions)obj).AllowTrackingKeyboard,
                Setter = static (obj, value) => ((global::VoiceHotKey.Settings.ActivationOptions)obj).AllowTrackingKeyboard = value,
                IgnoreCondition = null,
                NumberHandling = null,
                PropertyName = "AllowTrackingKeyboard",
                JsonPropertyName = null
            };
            properties[4] = JsonMetadataServices.CreatePropertyInfo(options, info4);
            
            var info5 = new JsonPropertyInfoValues<bool?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::VoiceHotKey.Settings.ActivationOptions),
                Converter = null,
                Getter = static obj => ((global::VoiceHotKey.Settings.ActivationOptions)obj).AllowTrackingMouse,
                Setter = static (obj, value) => ((global::VoiceHotKey.Settings.ActivationOptions)obj).AllowTrackingMouse = value,
                IgnoreCondition = null,
                NumberHandling = null,
                PropertyName = "AllowTrackingMouse",
                JsonPropertyName = null
            };
            properties[5] = JsonMetadataServices.CreatePropertyInfo(options, info5);
            
            var info6 = new JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::VoiceHotKey.Settings.ActivationOptions),
                Converter = null,
                Getter = static obj => ((global::VoiceHotKey.Settings.ActivationOptions)obj).UseInitialWindow,
                Setter = static (obj, value) => ((global::VoiceHotKey.Settings.ActivationOptions)obj).UseInitialWindow = value,
                IgnoreCondition = null,
                NumberHandling = null,
                PropertyName = "UseInitialWindow",
                JsonPropertyName = null
            };
            properties[6] = JsonMetadataServices.CreatePropertyInfo(options, info6);
            
            return properties;
        }
        
        /// <summary>
        /// Writes ActivationOptions in a fixed order: Version, HotKeys, LogKeys, LogMouse, the two
        /// consent flags, then UseInitialWindow. Every property is always written. Null values
        /// appear as JSON null and are never omitted.
        /// </summary>
        private void ActivationOptionsSerializeHandler(System.Text.Json.Utf8JsonWriter writer, global::VoiceHotKey.Settings.ActivationOptions? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            writer.WriteNumber(PropName_Version, value.Version);
            writer.WritePropertyName(PropName_HotKeys);
            ListHotKeyRecordSerializeHandler(writer, value.HotKeys);
            writer.WriteBoolean(PropName_LogKeys, value.LogKeys);
            writer.WriteBoolean(PropName_LogMouse, value.LogMouse);
            writer.WritePropertyName(PropName_AllowTrackingKeyboard);
            // Serialized through the NullableBoolean type info so a null consent is written as
            // null rather than being coerced to false.
            global::System.Text.Json.JsonSerializer.Serialize(writer, value.AllowTrackingKeyboard, NullableBoolean);
            writer.WritePropertyName(PropName_AllowTrackingMouse);
            global::System.Text.Json.JsonSerializer.Serialize(writer, value.AllowTrackingMouse, NullableBoolean);
            writer.WriteBoolean(PropName_UseInitialWindow, value.UseInitialWindow);
            writer.WriteEndObject();
        }

        public JsonTypeInfo<global::VoiceHotKey.Settings.AIItemDto> AIItemDto
        {
            get => _AIItemDto ??= (JsonTypeInfo<global::VoiceHotKey.Settings.AIItemDto>)Options.GetTypeInfo(typeof(global::VoiceHotKey.Settings.AIItemDto));
        }

        /// <summary>
        /// AIItemDto has no parameterless constructor. Reading collects all four values first and
        /// then calls the constructor once.
        /// </summary>
        private JsonTypeInfo<global::VoiceHotKey.Settings.AIItemDto> Create_AIItemDto(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::VoiceHotKey.Settings.AIItemDto>(options, out JsonTypeInfo<global::VoiceHotKey.Settings.AIItemDto> jsonTypeInfo))
            {
                var objectInfo = new JsonObjectInfoValues<global::VoiceHotKey.Settings.AIItemDto>
                {
                    // The args indexes must line up with the Position values in
                    // AIItemDtoCtorParamInit. For example, args[2] is Prompt only because Prompt
                    // is declared at Position 2.
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::VoiceHotKey.Settings.AIItemDto((string)args[0], (string)args[1], (string)args[2], (string)args[3]),
                    PropertyMetadataInitializer = _ => AIItemDtoPropInit(options),
                    ConstructorParameterMetadataInitializer = AIItemDtoCtorParamInit,
                    SerializeHandler = AIItemDtoSerializeHandler
                };
                
                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<global::VoiceHotKey.Settings.AIItemDto>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }
            
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        
        /// <summary>
        /// These properties are init-only, so their setters here always throw. Values reach the
        /// object solely through constructor parameters, which are matched to these properties by
        /// name.
        /// </summary>
        private static JsonPropertyInfo[] AIItemDtoPropInit(JsonSerializerOptions options)
        {
            var properties = new JsonPropertyInfo[4];
            
            var info0 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::VoiceHotKey.Settings.AIItemDto),
                Converter = null,
                Getter = static obj => ((global::VoiceHotKey.Settings.AIItemDto)obj).Name,
                Setter = static (obj, value) => throw new System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                NumberHandling = null,
                PropertyName = "Name",
                JsonPropertyName = null
            };
            properties[0] = JsonMetadataServices.CreatePropertyInfo(options, info0);
            
            var info1 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::VoiceHotKey.Settings.AIItemDto),
                Converter = null,
                Getter = static obj => ((global::VoiceHotKey.Settings.AIItemDto)obj).Model,
                Setter = static (obj, value) => throw new System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                NumberHandling = null,
                PropertyName = "Model",
                JsonPropertyName = null
            };
            properties[1] = JsonMetadataServices.CreatePropertyInfo(options, info1);
            
            var info2 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::VoiceHotKey.Settings.AIItemDto),
                Converter = null,
                Getter = static obj => ((global::VoiceHotKey.Settings.AIItemDto)obj).Prompt,
                Setter = static (obj, value) => throw new System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                NumberHandling = null,
                PropertyName = "Prompt",
                JsonPropertyName = null
            };
            properties[2] = JsonMetadataServices.CreatePropertyInfo(options, info2);
            
            var info3 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::VoiceHotKey.Settings.AIItemDto),
                Converter = null,
                Getter = static obj => ((global::VoiceHotKey.Settings.AIItemDto)obj).Id,
                Setter = static (obj, value) => throw new System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                NumberHandling = null,
                PropertyName = "Id",
                JsonPropertyName = null
            };
            properties[3] = JsonMetadataServices.CreatePropertyInfo(options, info3);
            
            return properties;
        }
        
        /// <summary>
        /// Always writes all four strings in the order Name, Model, Prompt, Id. A null string is
        /// written as JSON null.
        /// </summary>
        private void AIItemDtoSerializeHandler(System.Text.Json.Utf8JsonWriter writer, global::VoiceHotKey.Settings.AIItemDto? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            writer.WriteString(PropName_Name, value.Name);
            writer.WriteString(PropName_Model, value.Model);
            writer.WriteString(PropName_Prompt, value.Prompt);
            writer.WriteString(PropName_Id, value.Id);
            writer.WriteEndObject();
        }
        
        /// <summary>
        /// Each Name here has to match a property name so JSON values can be routed to the right
        /// constructor argument. Renaming a constructor parameter without its property would leave
        /// that argument unmatched. HasDefaultValue is false everywhere, so an argument with no
        /// matching JSON value gets the type's default, which is null for string.
        /// </summary>
        private static JsonParameterInfoValues[] AIItemDtoCtorParamInit() => new JsonParameterInfoValues[]
        {
            new JsonParameterInfoValues
            {
                Name = "Name",
                ParameterType = typeof(string),
                Position = 0,
                HasDefaultValue = false,
                DefaultValue = null
            },
            new JsonParameterInfoValues
            {
                Name = "Model",
                ParameterType = typeof(string),
                Position = 1,
                HasDefaultValue = false,
                DefaultValue = null
            },
            new JsonParameterInfoValues
            {
                Name = "Prompt",
                ParameterType = typeof(string),
                Position = 2,
                HasDefaultValue = false,
                DefaultValue = null
            },
            new JsonParameterInfoValues
            {
                Name = "Id",
                ParameterType = typeof(string),
                Position = 3,
                HasDefaultValue = false,
                DefaultValue = null
            }
        };

        /// <summary>
        /// Used for the list of AI presets. Like the other accessors, it resolves through Options
        /// first and then caches.
        /// </summary>
        public JsonTypeInfo<global::VoiceHotKey.Settings.AIItemDto[]> AIItemDtoArray
        {
            get => _AIItemDtoArray ??= (JsonTypeInfo<global::VoiceHotKey.Settings.AIItemDto[]>)Options.GetTypeInfo(typeof(global::VoiceHotKey.Settings.AIItemDto[]));
        }

        private JsonTypeInfo<global::VoiceHotKey.Settings.AIItemDto[]> Create_AIItemDtoArray(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::VoiceHotKey.Settings.AIItemDto[]>(options, out JsonTypeInfo<global::VoiceHotKey.Settings.AIItemDto[]> jsonTypeInfo))
            {
                var arrayInfo = new JsonCollectionInfoValues<global::VoiceHotKey.Settings.AIItemDto[]>
                {
                    // Null because the library fills arrays itself on read; there is no
                    // user-visible constructor for an array type.
                    ObjectCreator = null,
                    SerializeHandler = AIItemDtoArraySerializeHandler
                };

                jsonTypeInfo = JsonMetadataServices.CreateArrayInfo<global::VoiceHotKey.Settings.AIItemDto>(options, arrayInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// An empty array is written as []. A null array is written as null, and a null element
        /// inside the array is written as null by the element handler.
        /// </summary>
        private void AIItemDtoArraySerializeHandler(System.Text.Json.Utf8JsonWriter writer, global::VoiceHotKey.Settings.AIItemDto[]? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();

            for (int i = 0; i < value.Length; i++)
            {
                AIItemDtoSerializeHandler(writer, value[i]);
            }

            writer.WriteEndArray();
        }
        public JsonTypeInfo<global::VoiceHotKey.Settings.AILicenseDto> AILicenseDto
        {
            get => _AILicenseDto ??= (JsonTypeInfo<global::VoiceHotKey.Settings.AILicenseDto>)Options.GetTypeInfo(typeof(global::VoiceHotKey.Settings.AILicenseDto));
        }

        /// <summary>
        /// AILicenseDto follows the same pattern as AIItemDto, with two constructor arguments in
        /// the order Name, Type.
        /// </summary>
        private JsonTypeInfo<global::VoiceHotKey.Settings.AILicenseDto> Create_AILicenseDto(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::VoiceHotKey.Settings.AILicenseDto>(options, out JsonTypeInfo<global::VoiceHotKey.Settings.AILicenseDto> jsonTypeInfo))
            {
                var objectInfo = new JsonObjectInfoValues<global::VoiceHotKey.Settings.AILicenseDto>
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::VoiceHotKey.Settings.AILicenseDto((string)args[0], (string)args[1]),
                    PropertyMetadataInitializer = _ => AILicenseDtoPropInit(options),
                    ConstructorParameterMetadataInitializer = AILicenseDtoCtorParamInit,
                    SerializeHandler = AILicenseDtoSerializeHandler
                };
                
                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<global::VoiceHotKey.Settings.AILicenseDto>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }
            
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        
        /// <summary>
        /// Both properties are init-only, so on read they are set only through the constructor.
        /// </summary>
        private static JsonPropertyInfo[] AILicenseDtoPropInit(JsonSerializerOptions options)
        {
            var properties = new JsonPropertyInfo[2];
            
            var info0 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::VoiceHotKey.Settings.AILicenseDto),
                Converter = null,
                Getter = static obj => ((global::VoiceHotKey.Settings.AILicenseDto)obj).Name,
                Setter = static (obj, value) => throw new System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                NumberHandling = null,
                PropertyName = "Name",
                JsonPropertyName = null
            };
            properties[0] = JsonMetadataServices.CreatePropertyInfo(options, info0);
            
            var info1 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::VoiceHotKey.Settings.AILicenseDto),
                Converter = null,
                Getter = static obj => ((global::VoiceHotKey.Settings.AILicenseDto)obj).Type,
                Setter = static (obj, value) => throw new System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                NumberHandling = null,
                PropertyName = "Type",
                JsonPropertyName = null
            };
            properties[1] = JsonMetadataServices.CreatePropertyInfo(options, info1);
            
            return properties;
        }
        
        /// <summary>
        /// Writes Name, then Type. A null AILicenseDto is written as a bare JSON null, not as an
        /// empty object.
        /// </summary>
        private void AILicenseDtoSerializeHandler(System.Text.Json.Utf8JsonWriter writer, global::VoiceHotKey.Settings.AILicenseDto? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            writer.WriteString(PropName_Name, value.Name);
            writer.WriteString(PropName_Type, value.Type);
            writer.WriteEndObject();
        }
    }
}
