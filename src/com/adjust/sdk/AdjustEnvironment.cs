using System;

namespace com.adjust.sdk
{
    // Use this enumeration to configure your environment.
    // To ensure you'll never run sandbox on an app served publically, we strictly
    // insist you to use the Environment enumeration, when instantiating your config.
    public enum AdjustEnvironment
    {
        /// <summary>
        /// Sandbox is 0, the default value of an uninitialized field.
        /// </summary>
        Sandbox,
        Production
    }
}
