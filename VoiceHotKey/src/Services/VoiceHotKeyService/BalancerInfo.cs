/*
 * Holds a balancer entry with an optional blacklist mark, read as a flag through InBlacklist.
 */
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Threading;
using Microsoft.Extensions.DependencyInjection;
using NLog;
using ReactiveUI;
using System.Reactive;
using VoiceHotKey.Settings;

namespace VoiceHotKey.Services.VoiceHotKeyService
{
    internal class BalancerInfo
    {
        public BalancerDto Dto { get; }
        public DateTime? BlacklistTimestamp { get; set; }

        public bool InBlacklist => BlacklistTimestamp.HasValue;

        public BalancerInfo(BalancerDto dto)
        {
            Dto = dto;
        }

        /// <summary>
        /// Copies only Dto, so the clone has no blacklist mark.
        /// </summary>
        public BalancerInfo Clone()
        {
            return new BalancerInfo(Dto);
        }
    }
}
