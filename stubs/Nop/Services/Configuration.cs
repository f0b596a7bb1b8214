// Stand-in for the nopCommerce host: settings stored as key/value rows per store (0 = all stores).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;
using Nop.Core.Configuration;
using Nop.Core.Domain.Configuration;
using Nop.Data;

namespace Nop.Services.Configuration
{
    /// <summary>
    /// Settings map property by property to rows keyed "type.property" in lower case. A store's own
    /// row is read ahead of the store 0 row, and an override is removed by deleting the store's
    /// row.
    /// </summary>
    public interface ISettingService
    {
        Task<T> LoadSettingAsync<T>(int storeId = 0) where T : ISettings, new();
        Task SaveSettingAsync<T>(T settings, int storeId = 0) where T : ISettings, new();
        Task SaveSettingOverridablePerStoreAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector,
            bool overrideForStore, int storeId = 0, bool clearCache = true) where T : ISettings, new();
        Task<bool> SettingExistsAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, int storeId = 0)
            where T : ISettings, new();
        Task DeleteSettingAsync<T>() where T : ISettings, new();
        Task ClearCacheAsync();
        string GetSettingKey<TSettings, T>(TSettings settings, Expression<Func<TSettings, T>> keySelector) where TSettings : ISettings, new();
    }

    public class SettingService : ISettingService
    {
        private readonly IRepository<Setting> _settingRepository;

        public SettingService(IRepository<Setting> settingRepository) => _settingRepository = settingRepository;

        private static string Key(Type type, string property) => $"{type.Name}.{property}".ToLowerInvariant();

        private static IEnumerable<PropertyInfo> Properties(Type type) =>
            type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.CanWrite);

        private static string ToText(PropertyInfo property, object value) => value switch
        {
            null => string.Empty,
            IEnumerable<string> list => string.Join(",", list),
            _ => TypeDescriptor.GetConverter(property.PropertyType).ConvertToInvariantString(value)
        };

        private static object FromText(PropertyInfo property, string text) =>
            property.PropertyType == typeof(List<string>)
                ? text.Split(',', StringSplitOptions.RemoveEmptyEntries).ToList()
                : TypeDescriptor.GetConverter(property.PropertyType).ConvertFromInvariantString(text);

        private async Task SetValueAsync(string key, string value, int storeId)
        {
            var setting = await _settingRepository.Table.FirstOrDefaultAsync(s => s.Name == key && s.StoreId == storeId);
            if (setting is null)
                await _settingRepository.InsertAsync(new Setting { Name = key, Value = value, StoreId = storeId });
            else
            {
                setting.Value = value;
                await _settingRepository.UpdateAsync(setting);
            }
        }

        public async Task<T> LoadSettingAsync<T>(int storeId = 0) where T : ISettings, new()
        {
            var settings = new T();
            var stored = await _settingRepository.Table
                .Where(s => s.Name.StartsWith(typeof(T).Name.ToLower() + ".") && (s.StoreId == 0 || s.StoreId == storeId))
                .ToListAsync();
            foreach (var property in Properties(typeof(T)))
            {
                var key = Key(typeof(T), property.Name);
                var setting = stored.Where(s => s.Name == key).OrderByDescending(s => s.StoreId).FirstOrDefault();
                // A stored value the type converter cannot read makes this throw. nopCommerce
                // skips such a property and leaves its default.
                if (setting is not null)
                    property.SetValue(settings, FromText(property, setting.Value));
            }
            return settings;
        }

        public async Task SaveSettingAsync<T>(T settings, int storeId = 0) where T : ISettings, new()
        {
            foreach (var property in Properties(typeof(T)))
                await SetValueAsync(Key(typeof(T), property.Name), ToText(property, property.GetValue(settings)), storeId);
        }

        public async Task SaveSettingOverridablePerStoreAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector,
            bool overrideForStore, int storeId = 0, bool clearCache = true) where T : ISettings, new()
        {
            // A selector that is not a plain member access throws InvalidCastException here, where
            // nopCommerce throws ArgumentException.
            var property = (PropertyInfo)((MemberExpression)keySelector.Body).Member;
            var key = Key(typeof(T), property.Name);
            if (overrideForStore || storeId == 0)
                await SetValueAsync(key, ToText(property, property.GetValue(settings)), storeId);
            else
            {
                var setting = await _settingRepository.Table.FirstOrDefaultAsync(s => s.Name == key && s.StoreId == storeId);
                if (setting is not null)
                    await _settingRepository.DeleteAsync(setting);
            }
        }

        public async Task<bool> SettingExistsAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, int storeId = 0)
            where T : ISettings, new()
        {
            var key = GetSettingKey(settings, keySelector);
            return await _settingRepository.Table.AnyAsync(s => s.Name == key && s.StoreId == storeId);
        }

        public async Task DeleteSettingAsync<T>() where T : ISettings, new()
        {
            var prefix = typeof(T).Name.ToLower() + ".";
            foreach (var setting in await _settingRepository.Table.Where(s => s.Name.StartsWith(prefix)).ToListAsync())
                await _settingRepository.DeleteAsync(setting);
        }

        /// <summary>Settings are read from the database on every load, so there is no cache to clear.</summary>
        public Task ClearCacheAsync() => Task.CompletedTask;

        public string GetSettingKey<TSettings, T>(TSettings settings, Expression<Func<TSettings, T>> keySelector) where TSettings : ISettings, new() =>
            Key(typeof(TSettings), ((MemberExpression)keySelector.Body).Member.Name);
    }
}
