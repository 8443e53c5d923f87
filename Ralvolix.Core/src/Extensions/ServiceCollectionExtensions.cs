/*
 * Registers Polly resilience policies and typed HTTP clients. AddPolicies must run first, because
 * the client builders look up the "HttpRetry" and "HttpCircuitBreaker" policies by name in the
 * registry it creates. Each client gets a 30-second timeout, the current UI culture as
 * Accept-Language, retry then circuit-breaker handlers, and a primary handler resolved from the
 * MvvmCross container. The authentication handler is added only when requested.
 */
using System;
using System.Globalization;
using System.Net.Http;
using System.Net.Http.Headers;
using Ralvolix.Core.ApiServices.Options;
using Ralvolix.Core.ApiServices.Services;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using MvvmCross;
using Polly;
using Polly.Extensions.Http;
using Polly.Registry;

namespace Ralvolix.Core.Extensions
{
    public static class ServiceCollectionExtensions
    {
        /// <summary>
        /// HttpClient.Timeout covers the whole handler pipeline, so all retry attempts and backoff
        /// waits share this single 30-second budget.
        /// </summary>
        private static TimeSpan Timeout => TimeSpan.FromSeconds(30);

        public static IServiceCollection AddPolicies(
            this IServiceCollection services,
            IConfiguration configuration)
        {
            services.Configure<PolicyOptions>(configuration);
            // Bound immediately because the policies are built now rather than per request. Later
            // configuration changes do not alter them.
            var policyOptions = configuration.Get<PolicyOptions>();
            IPolicyRegistry<string> registry = services.AddPolicyRegistry();

            // Retries transient failures (HttpRequestException, 5xx and 408) Count times, waiting
            // BackoffPower^attempt seconds. For example, power 2 with count 3 waits 2, then 4,
            // then 8 seconds.
            registry.Add(
                "HttpRetry",
                HttpPolicyExtensions
                    .HandleTransientHttpError()
                    .WaitAndRetryAsync(
                        policyOptions.HttpRetry.Count,
                        retryAttempt => TimeSpan.FromSeconds(
                            Math.Pow(policyOptions.HttpRetry.BackoffPower, retryAttempt))));

            // Opens after the configured number of consecutive transient failures. It then rejects
            // calls for DurationOfBreak before letting a trial call through.
            registry.Add(
                "HttpCircuitBreaker",
                HttpPolicyExtensions
                    .HandleTransientHttpError()
                    .CircuitBreakerAsync(
                        policyOptions.HttpCircuitBreaker.ExceptionsAllowedBeforeBreaking,
                        policyOptions.HttpCircuitBreaker.DurationOfBreak));
            return services;
        }

        /// <summary>
        /// This overload sets no BaseAddress, so requests through these clients need absolute URIs.
        /// </summary>
        public static IServiceCollection AddSoltenorHttpClient<TClient, TImplementation>(
            this IServiceCollection services,
            bool requiresAuthorization = true)
            where TClient : class
            where TImplementation : class, TClient
        {
            var builder = services
                .AddHttpClient<TClient, TImplementation>()
                .ConfigureHttpClient((serviceProvider, httpClient) =>
                {
                    httpClient.Timeout = Timeout;
                    // The header takes the culture in force when each client instance is created,
                    // not when a request is sent.
                    httpClient.DefaultRequestHeaders.AcceptLanguage
                        .Add(new StringWithQualityHeaderValue(CultureInfo.CurrentUICulture.ToString()));
                });

            // Handlers run outermost first. Retry wraps the circuit breaker, so the breaker counts
            // every attempt, and the authentication handler added below sits inside both. The
            // primary handler is resolved from the MvvmCross container, so it must be registered
            // there before the first client is built.
            builder.AddPolicyHandlerFromRegistry("HttpRetry")
                        .AddPolicyHandlerFromRegistry("HttpCircuitBreaker")
                        .ConfigurePrimaryHttpMessageHandler(() => Mvx.IoCProvider.Resolve<HttpMessageHandler>());
            if (requiresAuthorization)
            {
                builder.AddHttpMessageHandler<AuthenticationDelegatingHandler>();
            }

            return builder.Services;
        }

        public static IServiceCollection AddSoltenorHttpClient<TClient, TImplementation, TClientOptions>(
            this IServiceCollection services,
            IConfiguration configuration,
            bool requiresAuthorization = true)
            where TClient : class
            where TImplementation : class, TClient
            where TClientOptions : HttpClientOptions, new()
        {
            // Binds TClientOptions from the given configuration section. The value is read back
            // below each time a client is built.
            services.Configure<TClientOptions>(configuration);

            var builder = services
                .AddHttpClient<TClient, TImplementation>()
                .ConfigureHttpClient((serviceProvider, httpClient) =>
                {
                    var options = serviceProvider.GetRequiredService<IOptions<TClientOptions>>().Value;
                    // The base address comes from the bound options, so relative request URIs
                    // resolve against it.
                    httpClient.BaseAddress = options.BaseAddress;
                    httpClient.Timeout = Timeout;
                    httpClient.DefaultRequestHeaders.AcceptLanguage
                        .Add(new StringWithQualityHeaderValue(CultureInfo.CurrentUICulture.ToString()));
                });

            builder.AddPolicyHandlerFromRegistry("HttpRetry")
                        .AddPolicyHandlerFromRegistry("HttpCircuitBreaker")
                        .ConfigurePrimaryHttpMessageHandler(() => Mvx.IoCProvider.Resolve<HttpMessageHandler>());
            if (requiresAuthorization)
            {
                builder.AddHttpMessageHandler<AuthenticationDelegatingHandler>();
            }

            return builder.Services;
        }
    }
}
