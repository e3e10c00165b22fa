/*
 * Abstracts the time source so SaciTokenManagment can take a substitute.
 */
using System;

namespace SaciTokenUtils
{
    public interface ISaciDateProvider
    {
        DateTime GetInternetDate();
    }
}
