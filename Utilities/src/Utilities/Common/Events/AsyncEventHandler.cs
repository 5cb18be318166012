/*
 * Task-returning event handler delegates, one taking plain EventArgs and one generic over the
 * argument type, so a raiser can await its subscribers.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;

namespace Utilities.Common.Events
{
    #region Delegates

    public delegate Task AsyncEventHandler(object sender, EventArgs e);

    [Obfuscation(Exclude = false, Feature = "-rename", ApplyToMembers = false)]
    public delegate Task AsyncEventHandler<TEventArgs>(object sender, TEventArgs e);

    #endregion
}
