/*
 * Base animator whose Update and Apply do nothing; SceneNode.Update calls Update, then Apply, on
 * each one.
 */
using Syvidor.Daltavia.Stubble.InteropTypes;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Loaders;

namespace Syvidor.Demo.Legacy
{
    public class Animator
    {
        public virtual void Update(double dt)
        {
        }

        public virtual void Apply(SceneNode target)
        {
        }
    }
}
