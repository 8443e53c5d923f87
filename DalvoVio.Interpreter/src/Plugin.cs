/*
 * Registers Interpreter as a lazily built singleton and adds InterpreterAgent as one agent
 * implementation among those Interpreter gets through ResolveAll.
 */
using MvvmCross;
using MvvmCross.IoC;
using MvvmCross.Plugin;
using DalvoVio.Core;
using DalvoVio.Imaging.Interfaces;

namespace DalvoVio.Interpreter
{
    [MvxPlugin, Preserve(AllMembers = true)]
    public class Plugin : IMvxPlugin

    {
        public void Load()
        {
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IInterpreter, Interpreter>();

            Mvx.IoCProvider.LazyConstructAndAddImplementation<IInterpreterAgent, InterpreterAgent>();
        }
    }
}
