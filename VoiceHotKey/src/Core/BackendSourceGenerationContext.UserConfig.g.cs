namespace VoiceHotKey.Core
{
    internal partial class BackendSourceGenerationContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        /// <summary>
        /// Each accessor resolves its type info once through Options and caches it in the backing
        /// field. Concurrent first calls may resolve twice, but they store an equivalent result.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::VoiceHotKey.Services.VoiceHotKeyService.UserConfigSubstitutions> UserConfigSubstitutions => _UserConfigSubstitutions ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::VoiceHotKey.Services.VoiceHotKeyService.UserConfigSubstitutions>)Options.GetTypeInfo(typeof(global::VoiceHotKey.Services.VoiceHotKeyService.UserConfigSubstitutions));
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::VoiceHotKey.Services.VoiceHotKeyService.UserDto> UserDto => _UserDto ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::VoiceHotKey.Services.VoiceHotKeyService.UserDto>)Options.GetTypeInfo(typeof(global::VoiceHotKey.Services.VoiceHotKeyService.UserDto));
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::VoiceHotKey.Services.VoiceHotKeyService.UserLicenseDto> UserLicenseDto => _UserLicenseDto ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::VoiceHotKey.Services.VoiceHotKeyService.UserLicenseDto>)Options.GetTypeInfo(typeof(global::VoiceHotKey.Services.VoiceHotKeyService.UserLicenseDto));

        /// <summary>
        /// This builds metadata for two read-only members of UserConfigResponse. Array slot order
        /// matches the order in which they are declared here.
        /// </summary>
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] UserConfigResponsePropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[2];

            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::VoiceHotKey.Services.VoiceHotKeyService.UserConfigResponse),
                Converter = null,
                Getter = static (obj) => ((global::VoiceHotKey.Services.VoiceHotKeyService.UserConfigResponse)obj).Has,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Has",
                JsonPropertyName = null
            };

            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<bool>(options, info0);

            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Text.Json.Nodes.JsonObject>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::VoiceHotKey.Services.VoiceHotKeyService.UserConfigResponse),
                Converter = null,
                Getter = static (obj) => ((global::VoiceHotKey.Services.VoiceHotKeyService.UserConfigResponse)obj).Data,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Data",
                JsonPropertyName = null
            };

            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Text.Json.Nodes.JsonObject>(options, info1);

            return properties;
        }

        /// <summary>
        /// A null response serializes as a bare JSON null rather than an empty object.
        /// </summary>
        private void UserConfigResponseSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::VoiceHotKey.Services.VoiceHotKeyService.UserConfigResponse? value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            // Property order here fixes the output order: "Has" always comes before "Data". Both
            // members are always written, with no ignore condition applied.
            writer.WriteBoolean(PropName_Has, value.Has);
            writer.WritePropertyName(PropName_Data);
            // Data is written through the JsonObject type info of this same context rather than by
            // reflection. A null Data still produces "Data": null, because the property name is
            // written first.
            global::System.Text.Json.JsonSerializer.Serialize(writer, value.Data, JsonObject);
            writer.WriteEndObject();
        }

        /// <summary>
        /// Parameter names must match the property names "Has" and "Data" so that JSON members bind
        /// to constructor arguments; Position is the index into the args array passed to the
        /// constructor delegate.
        /// </summary>
        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] UserConfigResponseCtorParamInit() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
        {
            new()
            {
                Name = "Has",
                ParameterType = typeof(bool),
                Position = 0,
                HasDefaultValue = false,
                DefaultValue = false
            },
            new()
            {
                Name = "Data",
                ParameterType = typeof(global::System.Text.Json.Nodes.JsonObject),
                Position = 1,
                HasDefaultValue = false,
                DefaultValue = null
            },
        };

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::VoiceHotKey.Services.VoiceHotKeyService.UserConfigSubstitutions> Create_UserConfigSubstitutions(global::System.Text.Json.JsonSerializerOptions options)
        {
            // A converter registered at runtime for this type in the options takes precedence, and
            // the object metadata below is then skipped entirely. OriginatingResolver is still
            // stamped on either branch.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::VoiceHotKey.Services.VoiceHotKeyService.UserConfigSubstitutions>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::VoiceHotKey.Services.VoiceHotKeyService.UserConfigSubstitutions> jsonTypeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::VoiceHotKey.Services.VoiceHotKeyService.UserConfigSubstitutions>()
                {
                    // ObjectCreator is null because the type has no parameterless constructor;
                    // instances exist only through the constructor that takes the Items array as
                    // args[0].
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::VoiceHotKey.Services.VoiceHotKeyService.UserConfigSubstitutions((global::VoiceHotKey.Settings.SubstitutionPair[])args[0]),
                    PropertyMetadataInitializer = _ => UserConfigSubstitutionsPropInit(options),
                    ConstructorParameterMetadataInitializer = UserConfigSubstitutionsCtorParamInit,
                    SerializeHandler = UserConfigSubstitutionsSerializeHandler
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::VoiceHotKey.Services.VoiceHotKeyService.UserConfigSubstitutions>(options, objectInfo);
                // Setting NumberHandling to null means no type-level number handling override, so
                // the options-level setting applies.
                jsonTypeInfo.NumberHandling = null;
            }

            // This marks the metadata as produced by this context, which the options use to tie
            // the type info back to its resolver.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] UserConfigSubstitutionsPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[1];

            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::VoiceHotKey.Settings.SubstitutionPair[]>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::VoiceHotKey.Services.VoiceHotKeyService.UserConfigSubstitutions),
                Converter = null,
                Getter = static (obj) => ((global::VoiceHotKey.Services.VoiceHotKeyService.UserConfigSubstitutions)obj).Items,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Items",
                JsonPropertyName = null
            };

            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::VoiceHotKey.Settings.SubstitutionPair[]>(options, info0);

            return properties;
        }

        private void UserConfigSubstitutionsSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::VoiceHotKey.Services.VoiceHotKeyService.UserConfigSubstitutions? value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            // Only Items is emitted; the wrapper always produces an object with exactly one
            // member, even when the array is empty.
            writer.WritePropertyName(PropName_Items);
            // Items is written by the dedicated SubstitutionPair array handler, so the array and
            // each pair are serialized without reflection. Whether a null Items becomes JSON null
            // depends on that handler.
            SubstitutionPairArraySerializeHandler(writer, value.Items);

            writer.WriteEndObject();
        }

        /// <summary>
        /// This single parameter must be named "Items" to bind the JSON member of the same name to
        /// the constructor.
        /// </summary>
        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] UserConfigSubstitutionsCtorParamInit() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
        {
            new()
            {
                Name = "Items",
                ParameterType = typeof(global::VoiceHotKey.Settings.SubstitutionPair[]),
                Position = 0,
                HasDefaultValue = false,
                DefaultValue = null
            },
        };

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::VoiceHotKey.Services.VoiceHotKeyService.UserDto> Create_UserDto(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::VoiceHotKey.Services.VoiceHotKeyService.UserDto>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::VoiceHotKey.Services.VoiceHotKeyService.UserDto> jsonTypeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::VoiceHotKey.Services.VoiceHotKeyService.UserDto>()
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::VoiceHotKey.Services.VoiceHotKeyService.UserDto((string)args[0]),
                    PropertyMetadataInitializer = _ => UserDtoPropInit(options),
                    ConstructorParameterMetadataInitializer = UserDtoCtorParamInit,
                    SerializeHandler = UserDtoSerializeHandler
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::VoiceHotKey.Services.VoiceHotKeyService.UserDto>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] UserDtoPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[1];

            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::VoiceHotKey.Services.VoiceHotKeyService.UserDto),
                Converter = null,
                Getter = static (obj) => ((global::VoiceHotKey.Services.VoiceHotKeyService.UserDto)obj).Email,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Email",
                JsonPropertyName = null
            };

            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info0);

            return properties;
        }

        private void UserDtoSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::VoiceHotKey.Services.VoiceHotKeyService.UserDto? value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            // WriteString with a null Email writes a JSON null value rather than skipping the
            // member, so "Email" is always present in the output.
            writer.WriteString(PropName_Email, value.Email);

            writer.WriteEndObject();
        }

        /// <summary>
        /// "Email" is the only constructor parameter, so UserDto round-trips solely through this
        /// one member.
        /// </summary>
        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] UserDtoCtorParamInit() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
        {
            new()
            {
                Name = "Email",
                ParameterType = typeof(string),
                Position = 0,
                HasDefaultValue = false,
                DefaultValue = null
            },
        };

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::VoiceHotKey.Services.VoiceHotKeyService.UserLicenseDto> Create_UserLicenseDto(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::VoiceHotKey.Services.VoiceHotKeyService.UserLicenseDto>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::VoiceHotKey.Services.VoiceHotKeyService.UserLicenseDto> jsonTypeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::VoiceHotKey.Services.VoiceHotKeyService.UserLicenseDto>()
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::VoiceHotKey.Services.VoiceHotKeyService.UserLicenseDto((string)args[0], (global::System.DateTime?)args[1], (global::System.DateTime?)args[2], (string?)args[3], (bool)args[4], (bool)args[5], (bool?)args[6], (bool?)args[7], (bool?)args[8], (int?)args[9], (int?)args[10], (bool?)args[11]),
                    PropertyMetadataInitializer = _ => UserLicenseDtoPropInit(options),
                    ConstructorParameterMetadataInitializer = UserLicenseDtoCtorParamInit,
                    SerializeHandler = UserLicenseDtoSerializeHandler
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::VoiceHotKey.Services.VoiceHotKeyService.UserLicenseDto>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
    }
}
