using System;

using Syvidor.Daltavia.Stubble;

namespace Syvidor.Demo
{
  // The base class for all script nodes. It is optional and provides only some basic functionality.
  public class BaseNode
  {
    // "platform" is C# - only. It is optional to have it.
    public Syvidor.Daltavia.Stubble.InteropTypes.PlatformUserData platform;

    public void Initialize() => Log($"Initializing node of type {GetType()}.");

    public void Shutdown() => Log($"Shutting down node of type {GetType()}.");

    protected void Log(string line)
    {
      // With no host log attached, output goes to the console instead.
      if (platform.daltavia != null)
        platform.daltavia.log(line);
      else
        Console.WriteLine(line);
    }
  }

  public class StringGenerator : BaseNode
  {
    // Must have Execute method with one-parameter (T time) where T is either a floating point or integral type.
    public void Execute(double time) => outputs.Set<string>("output", $"Hello from C# at {time} and number {Numeric}.");

    double Numeric => _numeric.Value;

    Pin<double> _numeric = new Pin<double>(3.14);

    // Inputs and outputs are a "must have" (otherwise no Pins will show in Stubble) but may also be empty.
    // Basic primitive types are supported: string, double, bool and int. Only string and bool preserve their type when
    // saved into the project file, any other primitive will always be serialized as a double.
    // Inputs are pins that are linked from other node outputs and it's a (runtime) error to write to them.
    public Pins inputs = new Pins();

    // Outputs are read-only to other nodes and can only be set by the node that owns them.
    public Pins outputs = new Pins()
    {
      ["output"] = new Pin<string>("")
    };

    /// <summary>
    /// Registers the _numeric field itself as the "numeric" input, so Numeric reads whatever that
    /// pin holds, which stays 3.14 until it is set.
    /// </summary>
    public StringGenerator() => inputs["numeric"] = _numeric; // Make visible at Stubble.
  }

  public class SimpleLogger : BaseNode
  {
    public void Execute(double time)
    {
      // "enabled" starts as true, so input is logged by default, and an empty input logs an empty
      // line.
      if (inputs.Get<bool>("enabled"))
        Log(inputs.Get<string>("input"));
    }

    public Pins inputs = new Pins()
    {
      ["enabled"] = true,
      ["input"] = ""
    };
  }

  // This class demonstrates that the class inheritance from BaseNode is optional.
  public class My2ndClass
  {
    public void Execute(double time) => Log($"Greetings from C# at {time}.");
    
    public Syvidor.Daltavia.Stubble.InteropTypes.PlatformUserData platform;

    /// <summary>
    /// Without BaseNode, this class needs its own copy of the logging fallback.
    /// </summary>
    void Log(string line)
    {
      if (platform.daltavia != null)
        platform.daltavia.log(line);
      else
        Console.WriteLine(line);
    }

    public Pins inputs = new Pins()
    {
      ["name"] = 10.2,
      ["a field"] = 4,
      ["another field"] = 5,
    };

    public Pins outputs = new Pins()
    {
      ["output"] = new Pin<bool>(true)
    };
  }
}
