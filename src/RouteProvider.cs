/*
 * Maps four public URL shapes onto the same LLMsTXT controller action, LLMsFile, which differ only
 * in whether a language segment, a page number, both or neither appear in the file name. Each
 * route that lacks a segment sets lang or page to null in its defaults, so the action always gets
 * both values.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Routing;
using Nop.Web.Framework.Mvc.Routing;

namespace MelveVo.Plugin.Misc.LLMsTXTGenerator
{
    /// <summary>
    /// Represents provider that provides llms.txt public routes
    /// </summary>
    public class RouteProvider : IRouteProvider
    {
        /// <summary>
        /// Register routes
        /// </summary>
        /// <param name="endpointRouteBuilder">Route builder</param>
        public void RegisterRoutes(IEndpointRouteBuilder endpointRouteBuilder)
        {
            endpointRouteBuilder.MapControllerRoute("llms.txt",
               "llms.txt",
               new { controller = "LLMsTXT", action = "LLMsFile", lang = (string?)null, page = (int?)null }
               );
            // The int constraint means "llms-3.txt" yields page 3 and lang null, while a name such
            // as "llms-abc.txt" does not match this route.
            endpointRouteBuilder.MapControllerRoute("llms-paginated.txt",
               "llms-{page:int}.txt",
               new { controller = "LLMsTXT", action = "LLMsFile", lang = (string?)null }
               );
            // A complex segment is split at the hyphen, so "llms_en-2.txt" gives lang "en" and
            // page 2.
            endpointRouteBuilder.MapControllerRoute("llms-lang-paginated.txt",
               "llms_{lang}-{page:int}.txt",
               new { controller = "LLMsTXT", action = "LLMsFile" }
               );
            endpointRouteBuilder.MapControllerRoute("llms-lang.txt",
               "llms_{lang}.txt",
               new { controller = "LLMsTXT", action = "LLMsFile", page = (int?)null }
               );
        }

        /// <summary>
        /// Gets a priority of route provider.
        /// </summary>
        public int Priority => 100;
    }
}
