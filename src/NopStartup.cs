using MelveVo.Plugin.Misc.LLMsTXTGenerator.Logger;
using MelveVo.Plugin.Misc.LLMsTXTGenerator.Services;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Infrastructure;

namespace MelveVo.Plugin.Misc.LLMsTXTGenerator
{
    /// <summary>
    /// Represents object for the configuring services on application startup
    /// </summary>
    public class NopStartup : INopStartup
    {
        /// <summary>
        /// Add and configure any of the middleware
        /// </summary>
        /// <param name="services">Collection of service descriptors</param>
        /// <param name="configuration">Configuration of the application</param>
        public void ConfigureServices(IServiceCollection services, IConfiguration configuration)
        {
            services.AddScoped<ILLMsTXTGeneratorService,LLMsTXTGeneratorService>();
            services.AddScoped<CMSManagerAdapter>();
            services.AddScoped<NopNewsReader>();
            services.AddScoped<TestDataPlugin>();
            services.AddScoped<ZENDATRALogger>(_ => new ZENDATRALogger(true) );
        }

        // No configuration needed in configure method
        public void Configure(IApplicationBuilder application)
        {
        }
        // Execute after all default initialization
        public int Order => 11;
    }
}
