/*
 * Merges one dictionary of lists into another in place and returns the target, so calls can be
 * chained. A new key receives the right-hand list object itself. An existing key gains only values
 * it does not already hold. For example, merging {p:[1,2], q:[3]} into {p:[1]} gives {p:[1,2],
 * q:[3]}.
 */
using System.Collections.Generic;

public static class ProcessIdWinIdMerger
{
    public static IDictionary<TKey, List<TValue>> Insert<TKey, TValue>(this IDictionary<TKey, List<TValue>> self, IDictionary<TKey, List<TValue>> right)
    {
        foreach (var pair in right)
        {
            if (self.Keys.Contains(pair.Key))
            {
                var processWinIds = self[pair.Key];

                foreach (var winId in pair.Value)
                {
                    if (!processWinIds.Contains(winId))
                    {
                        processWinIds.Add(winId);
                    }
                }
            }
            else
            {
                // This adds the right-hand list by reference, so later merges for that key append
                // to the list owned by the right-hand dictionary. Duplicates already inside that
                // list are kept.
                self.Add(pair);
            }
        }

        return self;
    }
}
