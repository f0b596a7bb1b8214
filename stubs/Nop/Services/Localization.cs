// Stand-in for the nopCommerce host: languages, string resources and localized settings.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Nop.Core;
using Nop.Core.Configuration;
using Nop.Core.Domain.Localization;
using Nop.Data;
using Nop.Services.Configuration;

namespace Nop.Services.Localization
{
    public interface ILanguageService
    {
        Task<IList<Language>> GetAllLanguagesAsync(bool showHidden = false, int storeId = 0);
    }

    public class LanguageService : ILanguageService
    {
        private readonly IRepository<Language> _languageRepository;

        public LanguageService(IRepository<Language> languageRepository) => _languageRepository = languageRepository;

        /// <summary>
        /// showHidden and storeId are ignored, and every language is returned in id order.
        /// nopCommerce leaves out unpublished languages unless showHidden is set, filters by store
        /// and sorts by display order.
        /// </summary>
        public async Task<IList<Language>> GetAllLanguagesAsync(bool showHidden = false, int storeId = 0) =>
            await _languageRepository.Table.OrderBy(l => l.Id).ToListAsync();
    }

    public interface ILocalizationService
    {
        Task<string> GetResourceAsync(string resourceKey);
        Task AddOrUpdateLocaleResourceAsync(IDictionary<string, string> resources, int? languageId = null);
        Task DeleteLocaleResourcesAsync(string resourceNamePrefix, int? languageId = null);
        Task<string> GetLocalizedSettingAsync<TSettings>(TSettings settings, Expression<Func<TSettings, string>> keySelector,
            int languageId, int storeId, bool returnDefaultValue = true, bool ensureTwoPublishedLanguages = true)
            where TSettings : ISettings, new();
        Task SaveLocalizedSettingAsync<TSettings>(TSettings settings, Expression<Func<TSettings, string>> keySelector,
            int languageId, string value) where TSettings : ISettings, new();
    }

    /// <summary>Resource names are kept in lower case, so keys are compared without case.</summary>
    public class LocalizationService : ILocalizationService
    {
        private const string SettingKeyGroup = "Setting";
        private readonly IRepository<LocaleStringResource> _resourceRepository;
        private readonly IRepository<LocalizedProperty> _localizedPropertyRepository;
        private readonly ILanguageService _languageService;
        private readonly ISettingService _settingService;
        private readonly IWorkContext _workContext;

        public LocalizationService(IRepository<LocaleStringResource> resourceRepository,
            IRepository<LocalizedProperty> localizedPropertyRepository,
            ILanguageService languageService,
            ISettingService settingService,
            IWorkContext workContext)
        {
            _resourceRepository = resourceRepository;
            _localizedPropertyRepository = localizedPropertyRepository;
            _languageService = languageService;
            _settingService = settingService;
            _workContext = workContext;
        }

        /// <summary>The resource in the working language; the key itself when there is none.</summary>
        public async Task<string> GetResourceAsync(string resourceKey)
        {
            var languageId = (await _workContext.GetWorkingLanguageAsync()).Id;
            var name = resourceKey.Trim().ToLowerInvariant();
            var resource = await _resourceRepository.Table
                .FirstOrDefaultAsync(r => r.LanguageId == languageId && r.ResourceName == name);
            return resource?.ResourceValue ?? resourceKey;
        }

        public async Task AddOrUpdateLocaleResourceAsync(IDictionary<string, string> resources, int? languageId = null)
        {
            var languageIds = languageId is null
                ? (await _languageService.GetAllLanguagesAsync()).Select(l => l.Id).ToList()
                : new List<int> { languageId.Value };
            foreach (var id in languageIds)
            foreach (var (key, value) in resources)
            {
                var name = key.ToLowerInvariant();
                var resource = await _resourceRepository.Table.FirstOrDefaultAsync(r => r.LanguageId == id && r.ResourceName == name);
                if (resource is null)
                    await _resourceRepository.InsertAsync(new LocaleStringResource { LanguageId = id, ResourceName = name, ResourceValue = value });
                else
                {
                    resource.ResourceValue = value;
                    await _resourceRepository.UpdateAsync(resource);
                }
            }
        }

        public async Task DeleteLocaleResourcesAsync(string resourceNamePrefix, int? languageId = null)
        {
            var prefix = resourceNamePrefix.ToLowerInvariant();
            var resources = await _resourceRepository.Table
                .Where(r => r.ResourceName.StartsWith(prefix) && (languageId == null || r.LanguageId == languageId))
                .ToListAsync();
            foreach (var resource in resources)
                await _resourceRepository.DeleteAsync(resource);
        }

        public async Task<string> GetLocalizedSettingAsync<TSettings>(TSettings settings, Expression<Func<TSettings, string>> keySelector,
            int languageId, int storeId, bool returnDefaultValue = true, bool ensureTwoPublishedLanguages = true)
            where TSettings : ISettings, new()
        {
            // storeId and ensureTwoPublishedLanguages are ignored here. In nopCommerce the latter
            // makes the default value come back when fewer than two languages are published.
            var key = _settingService.GetSettingKey(settings, keySelector);
            var localized = await _localizedPropertyRepository.Table.FirstOrDefaultAsync(p =>
                p.LocaleKeyGroup == SettingKeyGroup && p.LocaleKey == key && p.LanguageId == languageId);
            if (!string.IsNullOrEmpty(localized?.LocaleValue) || !returnDefaultValue)
                return localized?.LocaleValue ?? string.Empty;
            return keySelector.Compile()(settings);
        }

        public async Task SaveLocalizedSettingAsync<TSettings>(TSettings settings, Expression<Func<TSettings, string>> keySelector,
            int languageId, string value) where TSettings : ISettings, new()
        {
            var key = _settingService.GetSettingKey(settings, keySelector);
            var localized = await _localizedPropertyRepository.Table.FirstOrDefaultAsync(p =>
                p.LocaleKeyGroup == SettingKeyGroup && p.LocaleKey == key && p.LanguageId == languageId);
            if (localized is null)
                await _localizedPropertyRepository.InsertAsync(new LocalizedProperty
                {
                    LocaleKeyGroup = SettingKeyGroup, LocaleKey = key, LanguageId = languageId, LocaleValue = value ?? string.Empty
                });
            else
            {
                localized.LocaleValue = value ?? string.Empty;
                await _localizedPropertyRepository.UpdateAsync(localized);
            }
        }
    }
}
