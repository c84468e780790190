using TordeRia.Nfield.InterviewEngine.DependencyInjection;

namespace TordeRia.Nfield.InterviewEngine.Helpers
{
    /// <summary>The random numbers the randomizer draws from.</summary>
    [Binding(typeof(IRandom), Behavior = BindingBehavior.Singleton)]
    internal sealed class Random : IRandom
    {
        private readonly System.Random _random = new System.Random();

        public int Next()
        {
            lock (_random)
            {
                return _random.Next();
            }
        }

        public int Next(int maxValue)
        {
            lock (_random)
            {
                return _random.Next(maxValue);
            }
        }
    }

    /// <summary>Builds UI options from their "key=value" text.</summary>
    [Binding(typeof(Interfaces.IUIOptionFactory), Behavior = BindingBehavior.Singleton)]
    internal sealed class UIOptionFactory : Interfaces.IUIOptionFactory
    {
        public UIOption Build(string value) => UIOption.Parse(value);
    }
}
