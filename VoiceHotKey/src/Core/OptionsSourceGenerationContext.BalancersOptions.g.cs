#nullable enable annotations

namespace VoiceHotKey.Core
{
internal partial class OptionsSourceGenerationContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
{
    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::VoiceHotKey.Settings.HotKeyRecord> Create_HotKeyRecord(global::System.Text.Json.JsonSerializerOptions options)
    {
        // A converter registered on the options at runtime wins over the metadata below; only when
        // none applies is the contract built from these generated delegates.
        if (!TryGetTypeInfoForRuntimeCustomConverter<global::VoiceHotKey.Settings.HotKeyRecord>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::VoiceHotKey.Settings.HotKeyRecord> jsonTypeInfo))
        {
            global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::VoiceHotKey.Settings.HotKeyRecord> objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::VoiceHotKey.Settings.HotKeyRecord>()
            {
                // No parameterless creator is given, so the serializer cannot create an empty
                // record and fill it property by property.
                ObjectCreator = null,
                ObjectWithParameterizedConstructorCreator = static (args) => new global::VoiceHotKey.Settings.HotKeyRecord
                {
                    MouseButton = (global::System.Nullable<global::VoiceHotKey.Platforms.Mouse.MouseButtons>)args[0],
                    MouseExtraButton = (int)args[1],
                    OptionId = (string?)args[2],
                    ContextOptionId = (string?)args[3],
                    ContextOptionParam = (string?)args[4],
                    Key = (global::System.Nullable<global::Avalonia.Input.Key>)args[5],
                    Keys = (global::Avalonia.Input.Key[]?)args[6],
                    ModifierKeys = (global::Avalonia.Input.Key[]?)args[7],
                    Action = (string?)args[8],
                    HoldOption = (string?)args[9],
                },
                PropertyMetadataInitializer = _ => HotKeyRecordPropInit(options),
                ConstructorParameterMetadataInitializer = HotKeyRecordCtorParamInit,
                SerializeHandler = HotKeyRecordSerializeHandler
            };

            jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::VoiceHotKey.Settings.HotKeyRecord>(options, objectInfo);
            // Clearing number handling here means this type follows whatever the options say
            // rather than a type-level override.
            jsonTypeInfo.NumberHandling = null;
        }

        // Ties the resulting metadata to this context whether it came from the generated path or
        // from a runtime converter.
        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }

    /// <summary>
    /// Defines the source generated JSON serialization contract metadata for a given type.
    /// </summary>
    public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::VoiceHotKey.Settings.BalancerDto> BalancerDto
    {
        // The metadata is fetched once through the options and cached in the field; later reads
        // reuse the same instance, which stays bound to these options.
        get => _BalancerDto ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::VoiceHotKey.Settings.BalancerDto>)Options.GetTypeInfo(typeof(global::VoiceHotKey.Settings.BalancerDto));
    }

    /// <summary>
    /// Defines the source generated JSON serialization contract metadata for a given type.
    /// </summary>
    public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::VoiceHotKey.Settings.BalancerDto[]> BalancerDtoArray
    {
        get => _BalancerDtoArray ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::VoiceHotKey.Settings.BalancerDto[]>)Options.GetTypeInfo(typeof(global::VoiceHotKey.Settings.BalancerDto[]));
    }

    /// <summary>
    /// Defines the source generated JSON serialization contract metadata for a given type.
    /// </summary>
    public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::VoiceHotKey.Settings.BalancersOptions> BalancersOptions
    {
        get => _BalancersOptions ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::VoiceHotKey.Settings.BalancersOptions>)Options.GetTypeInfo(typeof(global::VoiceHotKey.Settings.BalancersOptions));
    }

    /// <summary>
    /// Defines the source generated JSON serialization contract metadata for a given type.
    /// </summary>
    public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::VoiceHotKey.Settings.HotKeyRecord> HotKeyRecord
    {
        get => _HotKeyRecord ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::VoiceHotKey.Settings.HotKeyRecord>)Options.GetTypeInfo(typeof(global::VoiceHotKey.Settings.HotKeyRecord));
    }

    /// <summary>
    /// The nine entries fix both the read order and the property count for AudioRecordingOptions;
    /// growing the class needs a matching array size and a matching write in the serialize handler.
    /// </summary>
    private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] AudioRecordingOptionsPropInit(global::System.Text.Json.JsonSerializerOptions options)
    {
        global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[9];

        var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string?>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::VoiceHotKey.Settings.AudioRecordingOptions),
            Converter = null,
            Getter = static obj => ((global::VoiceHotKey.Settings.AudioRecordingOptions)obj).SaveDirectory!,
            Setter = static (obj, value) => ((global::VoiceHotKey.Settings.AudioRecordingOptions)obj).SaveDirectory = value!,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "SaveDirectory",
            JsonPropertyName = null
        };
        properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info0);

        var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string?>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::VoiceHotKey.Settings.AudioRecordingOptions),
            Converter = null,
            Getter = static obj => ((global::VoiceHotKey.Settings.AudioRecordingOptions)obj).DeviceId!,
            Setter = static (obj, value) => ((global::VoiceHotKey.Settings.AudioRecordingOptions)obj).DeviceId = value!,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "DeviceId",
            JsonPropertyName = null
        };
        properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info1);

        var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string?>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::VoiceHotKey.Settings.AudioRecordingOptions),
            Converter = null,
            Getter = static obj => ((global::VoiceHotKey.Settings.AudioRecordingOptions)obj).DeviceName!,
            Setter = static (obj, value) => ((global::VoiceHotKey.Settings.AudioRecordingOptions)obj).DeviceName = value!,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "DeviceName",
            JsonPropertyName = null
        };
        properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info2);

        var info3 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string?>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::VoiceHotKey.Settings.AudioRecordingOptions),
            Converter = null,
            Getter = static obj => ((global::VoiceHotKey.Settings.AudioRecordingOptions)obj).SecondaryDeviceId!,
            Setter = static (obj, value) => ((global::VoiceHotKey.Settings.AudioRecordingOptions)obj).SecondaryDeviceId = value!,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "SecondaryDeviceId",
            JsonPropertyName = null
        };
        properties[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info3);

        var info4 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string?>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::VoiceHotKey.Settings.AudioRecordingOptions),
            Converter = null,
            Getter = static obj => ((global::VoiceHotKey.Settings.AudioRecordingOptions)obj).SecondaryDeviceName!,
            Setter = static (obj, value) => ((global::VoiceHotKey.Settings.AudioRecordingOptions)obj).SecondaryDeviceName = value!,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "SecondaryDeviceName",
            JsonPropertyName = null
        };
        properties[4] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info4);

        // DelayBeforeStop, RecordingTimeout and SilenceDurationThreshold are plain ints, so a JSON
        // null or a quoted number for them fails to read unless the options allow it.
        var info5 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<int>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::VoiceHotKey.Settings.AudioRecordingOptions),
            Converter = null,
            Getter = static obj => ((global::VoiceHotKey.Settings.AudioRecordingOptions)obj).DelayBeforeStop,
            Setter = static (obj, value) => ((global::VoiceHotKey.Settings.AudioRecordingOptions)obj).DelayBeforeStop = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "DelayBeforeStop",
            JsonPropertyName = null
        };
        properties[5] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info5);

        var info6 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<int>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::VoiceHotKey.Settings.AudioRecordingOptions),
            Converter = null,
            Getter = static obj => ((global::VoiceHotKey.Settings.AudioRecordingOptions)obj).RecordingTimeout,
            Setter = static (obj, value) => ((global::VoiceHotKey.Settings.AudioRecordingOptions)obj).RecordingTimeout = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "RecordingTimeout",
            JsonPropertyName = null
        };
        properties[6] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info6);

        // SilenceThreshold is a float, so values read from JSON are rounded to single precision;
        // for example 0.1 comes back as the nearest float rather than exactly 0.1.
        var info7 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<float>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::VoiceHotKey.Settings.AudioRecordingOptions),
            Converter = null,
            Getter = static obj => ((global::VoiceHotKey.Settings.AudioRecordingOptions)obj).SilenceThreshold,
            Setter = static (obj, value) => ((global::VoiceHotKey.Settings.AudioRecordingOptions)obj).SilenceThreshold = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "SilenceThreshold",
            JsonPropertyName = null
        };
        properties[7] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info7);

        var info8 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<int>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::VoiceHotKey.Settings.AudioRecordingOptions),
            Converter = null,
            Getter = static obj => ((global::VoiceHotKey.Settings.AudioRecordingOptions)obj).SilenceDurationThreshold,
            Setter = static (obj, value) => ((global::VoiceHotKey.Settings.AudioRecordingOptions)obj).SilenceDurationThreshold = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "SilenceDurationThreshold",
            JsonPropertyName = null
        };
        properties[8] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info8);

        return properties;
    }

    /// <summary>
    /// This fast path writes the object directly without going through the property metadata, so
    /// property names and order here must match the metadata list above to keep reading and writing
    /// symmetric.
    /// </summary>
    private void AudioRecordingOptionsSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::VoiceHotKey.Settings.AudioRecordingOptions? value)
    {
        // A null options object becomes a JSON null rather than an empty object.
        if (value == null)
        {
            writer.WriteNullValue();
            return;
        }

        writer.WriteStartObject();
        // The string properties are written with WriteString; a null value is written as a JSON
        // null by the writer, so a saved file can hold null for any of the five text fields.
        writer.WriteString(PropName_SaveDirectory, value.SaveDirectory!);
        writer.WriteString(PropName_DeviceId, value.DeviceId!);
        writer.WriteString(PropName_DeviceName, value.DeviceName!);
        writer.WriteString(PropName_SecondaryDeviceId, value.SecondaryDeviceId!);
        writer.WriteString(PropName_SecondaryDeviceName, value.SecondaryDeviceName!);
        writer.WriteNumber(PropName_DelayBeforeStop, value.DelayBeforeStop);
        writer.WriteNumber(PropName_RecordingTimeout, value.RecordingTimeout);
        // The float is written in its shortest round-trip form, so reading it back returns the
        // same float value.
        writer.WriteNumber(PropName_SilenceThreshold, value.SilenceThreshold);
        writer.WriteNumber(PropName_SilenceDurationThreshold, value.SilenceDurationThreshold);

        writer.WriteEndObject();
    }

    /// <summary>
    /// BalancerDto properties are read through the constructor only; the setters below exist to
    /// satisfy the metadata shape.
    /// </summary>
    private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] BalancerDtoPropInit(global::System.Text.Json.JsonSerializerOptions options)
    {
        global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[3];

        var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::VoiceHotKey.Settings.BalancerDto),
            Converter = null,
            Getter = static obj => ((global::VoiceHotKey.Settings.BalancerDto)obj).Name!,
            Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "Name",
            JsonPropertyName = null
        };
        properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info0);

        var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Guid>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::VoiceHotKey.Settings.BalancerDto),
            Converter = null,
            Getter = static obj => ((global::VoiceHotKey.Settings.BalancerDto)obj).Uuid,
            Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "Uuid",
            JsonPropertyName = null
        };
        properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info1);

        var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::VoiceHotKey.Settings.BalancerDto),
            Converter = null,
            Getter = static obj => ((global::VoiceHotKey.Settings.BalancerDto)obj).Url!,
            Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "Url",
            JsonPropertyName = null
        };
        properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info2);

        return properties;
    }

    private void BalancerDtoSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::VoiceHotKey.Settings.BalancerDto? value)
    {
        if (value == null)
        {
            writer.WriteNullValue();
            return;
        }

        writer.WriteStartObject();
        writer.WriteString(PropName_Name, value.Name!);
        // The Guid is written in the standard hyphenated form, for example
        // 00000000-0000-0000-0000-000000000000 for an empty id.
        writer.WriteString(PropName_Uuid, value.Uuid);
        writer.WriteString(PropName_Url, value.Url!);

        writer.WriteEndObject();
    }

    /// <summary>
    /// The names here must match the JSON property names so each value lands in the right
    /// constructor slot; positions 0, 1 and 2 line up with the argument indexes in the creator
    /// below.
    /// </summary>
    private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] BalancerDtoCtorParamInit() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
    {
        new()
        {
            Name = "Name",
            ParameterType = typeof(string),
            Position = 0,
            HasDefaultValue = false,
            DefaultValue = null
        },
        new()
        {
            Name = "Uuid",
            ParameterType = typeof(global::System.Guid),
            Position = 1,
            HasDefaultValue = false,
            DefaultValue = default(global::System.Guid)!
        },
        new()
        {
            Name = "Url",
            ParameterType = typeof(string),
            Position = 2,
            HasDefaultValue = false,
            DefaultValue = null
        }
    };

    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::VoiceHotKey.Settings.BalancerDto> Create_BalancerDto(global::System.Text.Json.JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<global::VoiceHotKey.Settings.BalancerDto>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::VoiceHotKey.Settings.BalancerDto> jsonTypeInfo))
        {
            global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::VoiceHotKey.Settings.BalancerDto> objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::VoiceHotKey.Settings.BalancerDto>()
            {
                ObjectCreator = null,
                ObjectWithParameterizedConstructorCreator = static (args) => new global::VoiceHotKey.Settings.BalancerDto((string)args[0], (global::System.Guid)args[1], (string)args[2]),
                PropertyMetadataInitializer = _ => BalancerDtoPropInit(options),
                ConstructorParameterMetadataInitializer = BalancerDtoCtorParamInit,
                SerializeHandler = BalancerDtoSerializeHandler
            };

            jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::VoiceHotKey.Settings.BalancerDto>(options, objectInfo);
            jsonTypeInfo.NumberHandling = null;
        }

        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }
    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::VoiceHotKey.Settings.BalancerDto[]> Create_BalancerDtoArray(global::System.Text.Json.JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<global::VoiceHotKey.Settings.BalancerDto[]>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::VoiceHotKey.Settings.BalancerDto[]> jsonTypeInfo))
        {
            global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::VoiceHotKey.Settings.BalancerDto[]> arrayInfo = new global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::VoiceHotKey.Settings.BalancerDto[]>()
            {
                // No creator is supplied because arrays are built by the serializer's own array
                // converter.
                ObjectCreator = null,
                SerializeHandler = BalancerDtoArraySerializeHandler
            };

            jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateArrayInfo<global::VoiceHotKey.Settings.BalancerDto>(options, arrayInfo);
            jsonTypeInfo.NumberHandling = null;
        }

        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }

    /// <summary>
    /// Array elements go through the same handler as single items, so a null entry inside the array
    /// becomes a JSON null rather than being skipped.
    /// </summary>
    private void BalancerDtoArraySerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::VoiceHotKey.Settings.BalancerDto[]? value)
    {
        if (value == null)
        {
            writer.WriteNullValue();
            return;
        }

        writer.WriteStartArray();

        // Writes elements in index order; an empty array yields an empty JSON array, not null.
        for (int i = 0; i < value.Length; i++)
        {
            BalancerDtoSerializeHandler(writer, value[i]);
        }

        writer.WriteEndArray();
    }

    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::VoiceHotKey.Settings.BalancersOptions> Create_BalancersOptions(global::System.Text.Json.JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<global::VoiceHotKey.Settings.BalancersOptions>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::VoiceHotKey.Settings.BalancersOptions> jsonTypeInfo))
        {
            global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::VoiceHotKey.Settings.BalancersOptions> objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::VoiceHotKey.Settings.BalancersOptions>()
            {
                // BalancersOptions has a parameterless constructor, so it is created first and
                // then filled through its settable Items property.
                ObjectCreator = static () => new global::VoiceHotKey.Settings.BalancersOptions(),
                ObjectWithParameterizedConstructorCreator = null,
                PropertyMetadataInitializer = _ => BalancersOptionsPropInit(options),
                ConstructorParameterMetadataInitializer = null,
                SerializeHandler = BalancersOptionsSerializeHandler
            };

            jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::VoiceHotKey.Settings.BalancersOptions>(options, objectInfo);
            jsonTypeInfo.NumberHandling = null;
        }

        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }
    private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] BalancersOptionsPropInit(global::System.Text.Json.JsonSerializerOptions options)
    {
        global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[1];

        var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::VoiceHotKey.Settings.BalancerDto[]?>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::VoiceHotKey.Settings.BalancersOptions),
            Converter = null,
            Getter = static obj => ((global::VoiceHotKey.Settings.BalancersOptions)obj).Items!,
            Setter = static (obj, value) => ((global::VoiceHotKey.Settings.BalancersOptions)obj).Items = value!,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "Items",
            JsonPropertyName = null
        };
        properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info0);

        return properties;
    }

    private void BalancersOptionsSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::VoiceHotKey.Settings.BalancersOptions? value)
    {
        if (value == null)
        {
            writer.WriteNullValue();
            return;
        }

        writer.WriteStartObject();
        // The property name is written here and the array handler writes the value; a null Items
        // therefore appears as "Items": null instead of being left out.
        writer.WritePropertyName(PropName_Items);
        BalancerDtoArraySerializeHandler(writer, value.Items!);

        writer.WriteEndObject();
    }
}
}
