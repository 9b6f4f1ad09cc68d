// Stand-in for the nopCommerce host (Nop.Web, Nop.Web.Framework): controller bases, models, attributes and routing.
using System.ComponentModel;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Routing;
using Nop.Core.Infrastructure;
using Nop.Services.Localization;

namespace Nop.Web.Framework
{
    public static class AreaNames
    {
        public const string ADMIN = "Admin";
    }
}

namespace Nop.Web.Framework.Models
{
    public record BaseNopModel
    {
    }
}

namespace Nop.Web.Framework.Mvc.ModelBinding
{
    /// <summary>
    /// The display name is the value of the locale resource
    /// </summary>
    public class NopResourceDisplayNameAttribute : DisplayNameAttribute
    {
        public NopResourceDisplayNameAttribute(string resourceKey) : base(resourceKey) => ResourceKey = resourceKey;

        public string ResourceKey { get; }

        public override string DisplayName =>
            EngineContext.Current.Resolve<ILocalizationService>().GetResourceAsync(ResourceKey).GetAwaiter().GetResult();
    }
}

namespace Nop.Web.Framework.Mvc.Filters
{
    // The stand-in checks no permission, closed store or language code
    public class CheckPermissionAttribute : Attribute
    {
        public CheckPermissionAttribute(string permission)
        {
        }
    }

    public class CheckAccessClosedStoreAttribute : Attribute
    {
        public CheckAccessClosedStoreAttribute(bool ignore = false)
        {
        }
    }

    public class CheckLanguageSeoCodeAttribute : Attribute
    {
        public CheckLanguageSeoCodeAttribute(bool ignore = false)
        {
        }
    }
}

namespace Nop.Web.Framework.Mvc.Routing
{
    public interface IRouteProvider
    {
        void RegisterRoutes(IEndpointRouteBuilder endpointRouteBuilder);
        int Priority { get; }
    }
}

namespace Nop.Web.Controllers
{
    public abstract class BasePublicController : Controller
    {
    }
}

namespace Nop.Web.Areas.Admin.Controllers
{
    /// <summary>
    /// Unlike nopCommerce's admin controller base, which also requires an admin login and validates
    /// antiforgery tokens, this stub only sets the Admin area, so admin actions here answer any
    /// request.
    /// </summary>
    [Area(Framework.AreaNames.ADMIN)]
    public abstract class BaseAdminController : Controller
    {
    }
}

namespace Nop.Web.Areas.Admin.Models.Common
{
    public enum SystemWarningLevel
    {
        Pass,
        Recommendation,
        CopyrightRemovalKey,
        Warning,
        Fail
    }

    public record SystemWarningModel
    {
        public SystemWarningLevel Level { get; set; }
        public string Text { get; set; }
        public bool DontEncode { get; set; }
    }

    public class SystemWarningCreatedEvent
    {
        public IList<SystemWarningModel> SystemWarnings { get; } = [];
    }
}
