using System.Collections.Generic;
using System.IO;
using TordeRia.Bootstrapping;
using TordeRia.DependencyInjection;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Base.Tests
{
    public interface IGreeter { string Name { get; } }

    [Binding(typeof(IGreeter), BindingBehavior.Singleton)]
    public class ScannedGreeter : IGreeter { public string Name => "scanned"; }

    public class GivenGreeter : IGreeter
    {
        public GivenGreeter(string name) { Name = name; }
        public string Name { get; }
    }

    public interface IOnlyForTasks { }

    [Binding(typeof(IOnlyForTasks), Scope = BindingScopes.Global)]
    public class OnlyForTasks : IOnlyForTasks { }

    [Binding(typeof(IRequireBootstrap), AllowMultipleBindings = true)]
    public class FirstStartup : IRequireBootstrap
    {
        /// <summary>
        /// The counters are static, so they outlive a test. The assembly disables parallel tests,
        /// so no other test changes them while this one runs.
        /// </summary>
        public static int Runs;
        public void Bootstrap() { Runs++; }
    }

    [Binding(typeof(IRequireBootstrap), AllowMultipleBindings = true)]
    public class SecondStartup : IRequireBootstrap
    {
        public static int Runs;
        public void Bootstrap() { Runs++; }
    }

    /// <summary>
    /// The bootstrap path as the program takes it: the TinyIoC resolver is initialized, assemblies
    /// are scanned for [Binding] classes, instances are bound and replaced.
    /// </summary>
    public class ResolverTests
    {
        /// <summary>
        /// Scans the assembly holding IBootstrapper and this test assembly, so the [Binding]
        /// classes above are bound.
        /// </summary>
        private static IDependencyResolver Bootstrapped()
        {
            return DependencyResolverProvider.Current.AddBindings(
                new AssemblyBinder(typeof(IBootstrapper).Assembly),
                new AssemblyBinder(typeof(ResolverTests).Assembly));
        }

        [Fact]
        public void AssemblyBinderBindsTheScannedClassesAndTheBootstrapperRunsEveryStartup()
        {
            // Initialize returns a handle whose disposal ends the resolver; without the using
            // block the next test's Initialize would throw.
            using (DependencyResolver.Initialize())
            {
                var resolver = Bootstrapped();
                // Reset after binding and before Bootstrap, so each count shows only this run.
                FirstStartup.Runs = SecondStartup.Runs = 0;

                resolver.Resolve<IBootstrapper>().Bootstrap();

                Assert.Equal(1, FirstStartup.Runs);
                Assert.Equal(1, SecondStartup.Runs);
                // Singleton behavior hands out one instance per resolver, and the resolver
                // resolves as itself.
                Assert.Same(resolver.Resolve<IGreeter>(), resolver.Resolve<IGreeter>());
                Assert.Same(resolver.Resolve<IFileHelper>(), resolver.Resolve<IFileHelper>());
                Assert.Same(resolver, resolver.Resolve<IDependencyResolver>());
            }
        }

        [Fact]
        public void RegisterAllAssemblyDependenciesAlsoBindsTheReferencedProductAssemblies()
        {
            using (DependencyResolver.Initialize())
            {
                var resolver = DependencyResolverProvider.Current;

                // Besides this assembly, the referenced product assemblies are scanned;
                // QuotaTraverser is found there.
                resolver.RegisterAllAssemblyDependencies(typeof(ResolverTests).Assembly);

                Assert.IsType<ScannedGreeter>(resolver.Resolve<IGreeter>());
                Assert.IsType<TordeRia.Nfield.Quota.QuotaTraverser>(resolver.Resolve<TordeRia.Nfield.Quota.IQuotaTraverser>());
                Assert.NotNull(resolver.Resolve<IBootstrapper>());
            }
        }

        [Fact]
        public void ClassesBoundForOneScopeStayOutOfAnAllScopeLoad()
        {
            using (DependencyResolver.Initialize())
            {
                var resolver = Bootstrapped();

                // OnlyForTasks is bound with the Global scope, and this load leaves it out.
                // TryResolve gives null where Resolve would throw.
                Assert.Null(resolver.TryResolve<IOnlyForTasks>());
            }
        }

        [Fact]
        public void ReplaceInstanceBinderReplacesTheScannedBinding()
        {
            using (DependencyResolver.Initialize())
            {
                var resolver = Bootstrapped();
                var given = new GivenGreeter("given");

                // A binding added after the scan wins over the scanned one.
                resolver.AddBindings(new ReplaceInstanceBinder<IGreeter>(given));

                Assert.Same(given, resolver.Resolve<IGreeter>());
            }
        }

        [Fact]
        public void TypeBinderBindsTheInterfaceAndInjectedArgumentsReachTheConstructor()
        {
            using (DependencyResolver.Initialize())
            {
                var resolver = DependencyResolverProvider.Current;
                resolver.AddBindings(new TypeBinder<IGreeter>(typeof(GivenGreeter), BindingBehavior.Transient));

                // The anonymous object's Name reaches the constructor's name parameter. The
                // transient binding gives a new instance per resolve.
                var greeter = resolver.ResolveWithInjectedArguments<IGreeter>(new { Name = "injected" });

                Assert.Equal("injected", greeter.Name);
            }
        }

        [Fact]
        public void DisposingTheResolverAllowsANewInitialization()
        {
            using (DependencyResolver.Initialize())
            {
                // A second Initialize while the first is still undisposed throws.
                Assert.Throws<System.InvalidOperationException>(() => DependencyResolver.Initialize());
            }

            using (DependencyResolver.Initialize())
            {
                // Nothing from the disposed resolver carries over, and nothing binds IGreeter
                // here.
                Assert.Null(DependencyResolverProvider.Current.TryResolve<IGreeter>());
            }
        }
    }
}
