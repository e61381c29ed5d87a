using Avalonia.Input;
using VoiceHotKey.Platforms.Mouse;
using VoiceHotKey.Services;
using VoiceHotKey.Settings;
using System.CodeDom.Compiler;
using System.Runtime.CompilerServices;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace VoiceHotKey.Core
{
    internal partial class BackendSourceGenerationContext : JsonSerializerContext
    {
        private JsonTypeInfo<HotKeyRecord> Create_HotKeyRecord(JsonSerializerOptions options)
        {
            // A converter for HotKeyRecord registered on the options at run time takes precedence.
            // The generated metadata below is built only when no such converter exists.
            if (!TryGetTypeInfoForRuntimeCustomConverter<HotKeyRecord>(options, out JsonTypeInfo<HotKeyRecord> jsonTypeInfo))
            {
                // Deserialization builds the record only through this argument array. Each args
                // index is the Position declared in HotKeyRecordCtorParamInit, so reordering
                // either list alone puts values into the wrong members or makes a cast throw. A
                // member absent from the JSON arrives as its type's default, so a missing
                // MouseExtraButton becomes 0 and a missing Key stays null.
                JsonObjectInfoValues<HotKeyRecord> objectInfo = new JsonObjectInfoValues<HotKeyRecord>()
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = args => new HotKeyRecord(){ MouseButton = (VoiceHotKey.Platforms.Mouse.MouseButtons?)args[0], MouseExtraButton = (System.Int32)args[1], OptionId = (System.String)args[2], ContextOptionId = (System.String)args[3], ContextOptionParam = (System.String)args[4], Key = (global::Avalonia.Input.Key?)args[5], Keys = (global::Avalonia.Input.Key[])args[6], ModifierKeys = (global::Avalonia.Input.Key[])args[7], Action = (System.String)args[8], HoldOption = (System.String)args[9] },
                    PropertyMetadataInitializer = _ => HotKeyRecordPropInit(options),
                    ConstructorParameterMetadataInitializer = HotKeyRecordCtorParamInit,
                    SerializeHandler = HotKeyRecordSerializeHandler
                };

                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<HotKeyRecord>(options, objectInfo);
                // Null leaves number handling to the setting on the options.
                jsonTypeInfo.NumberHandling = null;
            }

            // This is set on both branches, so even type info that comes from a run-time converter
            // records this context as its resolver.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        private static JsonPropertyInfo[] HotKeyRecordPropInit(JsonSerializerOptions options)
        {
            // There is one slot per member, ten backed by constructor arguments plus Length at
            // index 10.
            var properties = new JsonPropertyInfo[11];

            // The members are init-only and cannot be assigned after construction, so every setter
            // here throws. Reads set the members through the argument array in Create_HotKeyRecord
            // instead.
            var info0 = new JsonPropertyInfoValues<VoiceHotKey.Platforms.Mouse.MouseButtons?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(VoiceHotKey.Settings.HotKeyRecord),
                Converter = null,
                Getter = static obj => ((VoiceHotKey.Settings.HotKeyRecord)obj).MouseButton,
                Setter = static (obj, value) => { throw new System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."); },
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "MouseButton",
                JsonPropertyName = null
            };
            properties[0] = JsonMetadataServices.CreatePropertyInfo(options, info0);

            var info1 = new JsonPropertyInfoValues<System.Int32>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(VoiceHotKey.Settings.HotKeyRecord),
                Converter = null,
                Getter = static obj => ((VoiceHotKey.Settings.HotKeyRecord)obj).MouseExtraButton,
                Setter = static (obj, value) => { throw new System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."); },
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "MouseExtraButton",
                JsonPropertyName = null
            };
            properties[1] = JsonMetadataServices.CreatePropertyInfo(options, info1);

            var info2 = new JsonPropertyInfoValues<System.String>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(VoiceHotKey.Settings.HotKeyRecord),
                Converter = null,
                Getter = static obj => ((VoiceHotKey.Settings.HotKeyRecord)obj).OptionId,
                Setter = static (obj, value) => { throw new System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."); },
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "OptionId",
                JsonPropertyName = null
            };
            properties[2] = JsonMetadataServices.CreatePropertyInfo(options, info2);

            var info3 = new JsonPropertyInfoValues<System.String>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(VoiceHotKey.Settings.HotKeyRecord),
                Converter = null,
                Getter = static obj => ((VoiceHotKey.Settings.HotKeyRecord)obj).ContextOptionId,
                Setter = static (obj, value) => { throw new System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."); },
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "ContextOptionId",
                JsonPropertyName = null
            };
            properties[3] = JsonMetadataServices.CreatePropertyInfo(options, info3);

            var info4 = new JsonPropertyInfoValues<System.String>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(VoiceHotKey.Settings.HotKeyRecord),
                Converter = null,
                Getter = static obj => ((VoiceHotKey.Settings.HotKeyRecord)obj).ContextOptionParam,
                Setter = static (obj, value) => { throw new System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."); },
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "ContextOptionParam",
                JsonPropertyName = null
            };
            properties[4] = JsonMetadataServices.CreatePropertyInfo(options, info4);

            // Key has no getter and HotKeyRecordSerializeHandler does not write it, so written
            // output never carries Key. It can still be read in as constructor argument 5.
            var info5 = new JsonPropertyInfoValues<global::Avalonia.Input.Key?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(VoiceHotKey.Settings.HotKeyRecord),
                Converter = null,
                Getter = null,
                Setter = static (obj, value) => { throw new System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."); },
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Key",
                JsonPropertyName = null
            };
            properties[5] = JsonMetadataServices.CreatePropertyInfo(options, info5);

            var info6 = new JsonPropertyInfoValues<global::Avalonia.Input.Key[]?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(VoiceHotKey.Settings.HotKeyRecord),
                Converter = null,
                Getter = static obj => ((VoiceHotKey.Settings.HotKeyRecord)obj).Keys,
                Setter = static (obj, value) => { throw new System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."); },
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Keys",
                JsonPropertyName = null
            };
            properties[6] = JsonMetadataServices.CreatePropertyInfo(options, info6);

            var info7 = new JsonPropertyInfoValues<global::Avalonia.Input.Key[]?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(VoiceHotKey.Settings.HotKeyRecord),
                Converter = null,
                Getter = static obj => ((VoiceHotKey.Settings.HotKeyRecord)obj).ModifierKeys,
                Setter = static (obj, value) => { throw new System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."); },
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "ModifierKeys",
                JsonPropertyName = null
            };
            properties[7] = JsonMetadataServices.CreatePropertyInfo(options, info7);

            var info8 = new JsonPropertyInfoValues<System.String>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(VoiceHotKey.Settings.HotKeyRecord),
                Converter = null,
                Getter = static obj => ((VoiceHotKey.Settings.HotKeyRecord)obj).Action,
                Setter = static (obj, value) => { throw new System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."); },
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Action",
                JsonPropertyName = null
            };
            properties[8] = JsonMetadataServices.CreatePropertyInfo(options, info8);

            var info9 = new JsonPropertyInfoValues<System.String>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(VoiceHotKey.Settings.HotKeyRecord),
                Converter = null,
                Getter = static obj => ((VoiceHotKey.Settings.HotKeyRecord)obj).HoldOption,
                Setter = static (obj, value) => { throw new System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."); },
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "HoldOption",
                JsonPropertyName = null
            };
            properties[9] = JsonMetadataServices.CreatePropertyInfo(options, info9);

            // Length is ignored in both directions and has neither getter nor setter. It is not a
            // constructor parameter, which is why there are 11 property slots but only 10
            // parameters.
            var info10 = new JsonPropertyInfoValues<System.Int32>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(VoiceHotKey.Settings.HotKeyRecord),
                Converter = null,
                Getter = null,
                Setter = null,
                IgnoreCondition = JsonIgnoreCondition.Always,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Length",
                JsonPropertyName = null
            };
            properties[10] = JsonMetadataServices.CreatePropertyInfo(options, info10);

            return properties;
        }
        /// <summary>
        /// This is the fast-path writer, and it writes members in a fixed order. A null record
        /// becomes a JSON null rather than an empty object.
        /// </summary>
        private void HotKeyRecordSerializeHandler(Utf8JsonWriter writer, HotKeyRecord? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            writer.WritePropertyName(PropName_MouseButton);
            // This goes through the nullable type info, so an unset MouseButton is written as
            // null.
            JsonSerializer.Serialize(writer, value.MouseButton, NullableMouseButtons);
            writer.WriteNumber(PropName_MouseExtraButton, value.MouseExtraButton);
            // WriteString emits a JSON null for a null string, so unset text members are kept as
            // explicit nulls rather than dropped.
            writer.WriteString(PropName_OptionId, value.OptionId);
            writer.WriteString(PropName_ContextOptionId, value.ContextOptionId);
            writer.WriteString(PropName_ContextOptionParam, value.ContextOptionParam);
            // Keys and ModifierKeys share one array writer, so both lists come out in the same
            // format.
            writer.WritePropertyName(PropName_Keys);
            KeyArraySerializeHandler(writer, value.Keys);
            writer.WritePropertyName(PropName_ModifierKeys);
            KeyArraySerializeHandler(writer, value.ModifierKeys);
            writer.WriteString(PropName_Action, value.Action);
            writer.WriteString(PropName_HoldOption, value.HoldOption);
            writer.WriteEndObject();
        }
        /// <summary>
        /// Names match the property names, and Position indexes the args array in
        /// Create_HotKeyRecord. Each ParameterType must match the cast applied at that index, for
        /// example Int32 for MouseExtraButton at position 1.
        /// </summary>
        private static JsonParameterInfoValues[] HotKeyRecordCtorParamInit() => new JsonParameterInfoValues[] {
            new()
            {
                Name = "MouseButton",
                ParameterType = typeof(VoiceHotKey.Platforms.Mouse.MouseButtons?),
                Position = 0
            },
            new()
            {
                Name = "MouseExtraButton",
                ParameterType = typeof(System.Int32),
                Position = 1
            },
            new()
            {
                Name = "OptionId",
                ParameterType = typeof(System.String),
                Position = 2
            },
            new()
            {
                Name = "ContextOptionId",
                ParameterType = typeof(System.String),
                Position = 3
            },
            new()
            {
                Name = "ContextOptionParam",
                ParameterType = typeof(System.String),
                Position = 4
            },
            new()
            {
                Name = "Key",
                ParameterType = typeof(global::Avalonia.Input.Key?),
                Position = 5
            },
            new()
            {
                Name = "Keys",
                ParameterType = typeof(global::Avalonia.Input.Key[]),
                Position = 6
            },
            new()
            {
                Name = "ModifierKeys",
                ParameterType = typeof(global::Avalonia.Input.Key[]),
                Position = 7
            },
            new()
            {
                Name = "Action",
                ParameterType = typeof(System.String),
                Position = 8
            },
            new()
            {
                Name = "HoldOption",
                ParameterType = typeof(System.String),
                Position = 9
            }};

        public JsonTypeInfo<HotKeyRecord[]> HotKeyRecordArray
        {
            // This is resolved through Options so that options-level settings apply, then cached
            // in the field. Concurrent first reads may each resolve before one result is stored.
            get => _HotKeyRecordArray ??= (JsonTypeInfo<HotKeyRecord[]>)Options.GetTypeInfo(typeof(HotKeyRecord[]));
        }
        private JsonTypeInfo<HotKeyRecord[]> Create_HotKeyRecordArray(JsonSerializerOptions options)
        {
            // A run-time converter for the array type wins here as well. Otherwise the array
            // metadata is built from the element handler below.
            if (!TryGetTypeInfoForRuntimeCustomConverter<HotKeyRecord[]>(options, out JsonTypeInfo<HotKeyRecord[]> jsonTypeInfo))
            {
                JsonCollectionInfoValues<HotKeyRecord[]> collectionInfo = new JsonCollectionInfoValues<HotKeyRecord[]>
                {
                    ObjectCreator = null,
                    SerializeHandler = HotKeyRecordArraySerializeHandler
                };

                jsonTypeInfo = JsonMetadataServices.CreateArrayInfo(options, collectionInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        /// <summary>
        /// A null array writes null and an empty one writes []. A null element becomes a null
        /// entry, because HotKeyRecordSerializeHandler handles null itself.
        /// </summary>
        private void HotKeyRecordArraySerializeHandler(Utf8JsonWriter writer, HotKeyRecord[]? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();

            for (int i = 0; i < value.Length; i++)
            {
                HotKeyRecordSerializeHandler(writer, value[i]);
            }

            writer.WriteEndArray();
        }

        public JsonTypeInfo<SubstitutionPair> SubstitutionPair
        {
            get => _SubstitutionPair ??= (JsonTypeInfo<SubstitutionPair>)Options.GetTypeInfo(typeof(SubstitutionPair));
        }
        private JsonTypeInfo<SubstitutionPair> Create_SubstitutionPair(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<SubstitutionPair>(options, out JsonTypeInfo<SubstitutionPair> jsonTypeInfo))
            {
                // This follows the same pattern as HotKeyRecord: Match is args[0] and Replace is
                // args[1], matching the positions in SubstitutionPairCtorParamInit. A missing
                // member arrives as null.
                JsonObjectInfoValues<SubstitutionPair> objectInfo = new JsonObjectInfoValues<SubstitutionPair>()
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = args => new SubstitutionPair(){ Match = (System.String)args[0], Replace = (System.String)args[1] },
                    PropertyMetadataInitializer = _ => SubstitutionPairPropInit(options),
                    ConstructorParameterMetadataInitializer = SubstitutionPairCtorParamInit,
                    SerializeHandler = SubstitutionPairSerializeHandler
                };

                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<SubstitutionPair>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        private static JsonPropertyInfo[] SubstitutionPairPropInit(JsonSerializerOptions options)
        {
            // There are two slots, Match at index 0 and Replace at index 1.
            var properties = new JsonPropertyInfo[2];

            var info2 = new JsonPropertyInfoValues<System.String>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(VoiceHotKey.Settings.SubstitutionPair),
                Converter = null,
                Getter = static obj => ((VoiceHotKey.Settings.SubstitutionPair)obj).Match,
                Setter = static (obj, value) => { throw new System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."); },
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Match",
                JsonPropertyName = null
            };
            properties[0] = JsonMetadataServices.CreatePropertyInfo(options, info2);

            var info3 = new JsonPropertyInfoValues<System.String>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(VoiceHotKey.Settings.SubstitutionPair),
                Converter = null,
                Getter = static obj => ((VoiceHotKey.Settings.SubstitutionPair)obj).Replace,
                Setter = static (obj, value) => { throw new System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."); },
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Replace",
                JsonPropertyName = null
            };
            properties[1] = JsonMetadataServices.CreatePropertyInfo(options, info3);

            return properties;
        }
        /// <summary>
        /// For example, Match "teh" and Replace "the" give an object holding those two strings in
        /// that order. A null Replace is written as null, not omitted.
        /// </summary>
        private void SubstitutionPairSerializeHandler(Utf8JsonWriter writer, SubstitutionPair? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            writer.WriteString(PropName_Match, value.Match);
            writer.WriteString(PropName_Replace, value.Replace);
            writer.WriteEndObject();
        }
        /// <summary>
        /// Positions 0 and 1 must stay aligned with the casts in Create_SubstitutionPair. Swapping
        /// them alone would exchange Match and Replace on every read.
        /// </summary>
        private static JsonParameterInfoValues[] SubstitutionPairCtorParamInit() => new JsonParameterInfoValues[] {
            new()
            {
                Name = "Match",
                ParameterType = typeof(System.String),
                Position = 0
            },
            new()
            {
                Name = "Replace",
                ParameterType = typeof(System.String),
                Position = 1
            }};
    }
}
