/*
 * Assigns a prime to each distinct (parameter name, operator, value) triple and returns the same
 * prime when that triple comes back. Names sit in a singly linked list of LL_Parameters from Head,
 * and each name holds its own list of LL_PrimeOperatorValues; new nodes of both kinds are
 * prepended. Each new triple takes the current _nextPrime, which ConditionsOps.GetNextPrime then
 * replaces, so primes are handed out in call order.
 */
using ZENRERO.Revit.Business;

namespace ZENRERO.Revit.ScanningEngine;

internal sealed class ParameterPrimeIndex
{
    public LL_Parameters          Head      { get; private set; }
    /// <summary>
    /// Prime the next new triple will receive; it starts at firstPrime and is replaced through
    /// GetNextPrime each time a value node is created.
    /// </summary>
    private int                   _nextPrime;

    public ParameterPrimeIndex(int firstPrime)
    {
        _nextPrime = firstPrime;
        Head       = null;
    }

    public int GetOrCreate(string parameterName, string parameterOperator, string parameterValue)
    {
        Logger.LogDebug("ParameterPrimeIndex.GetOrCreate");

        // Try to find an existing name node.
        LL_Parameters node = Head;
        while (node != null)
        {
            // Names match by exact, case-sensitive equality, so "Area" and "area" get separate
            // nodes.
            if (node.ParameterName == parameterName)
                return GetOrCreateValue(node, parameterOperator, parameterValue);
            node = node.link;
        }

        // No name match — prepend a new name node with its first value.
        LL_PrimeOperatorValues newValueNode = new(_nextPrime, parameterOperator, parameterValue);
        // Captured before the next line overwrites _nextPrime, so the caller gets the prime stored
        // in newValueNode.
        int newPrime = _nextPrime;
        _nextPrime   = ConditionsOps.GetNextPrime(_nextPrime);

        LL_Parameters newNameNode = new(parameterName, newValueNode) { link = Head };
        Head                      = newNameNode;

        return newPrime;
    }

    private int GetOrCreateValue(LL_Parameters paramNode,
                                 string        parameterOperator,
                                 string        parameterValue)
    {
        Logger.LogDebug($"{nameof(ParameterPrimeIndex)}.{nameof(GetOrCreateValue)}(op={parameterOperator}, value={parameterValue})");

        // If there is already a value node, search for a matching (op, value).
        if (paramNode.ValidValueHead != null)
        {
            LL_PrimeOperatorValues node = paramNode.ValidValueHead;
            while (node != null)
            {
                // Both operator and value must match; e.g. with firstPrime 2, ("Width", ">", "5")
                // gets 2 and a later ("Width", "<", "5") gets whatever GetNextPrime(2) returned.
                if (node.Operator == parameterOperator && node.Value == parameterValue)
                    return node.Prime;
                node = node.link;
            }

            // Prepend another value node into the existing ValidValueHead.
            LL_PrimeOperatorValues newNode = new(_nextPrime, parameterOperator, parameterValue)
            {
                link = paramNode.ValidValueHead
            };
            paramNode.ValidValueHead = newNode;
        }
        else
        {
            // No value nodes yet — create the first one.
            paramNode.ValidValueHead = new LL_PrimeOperatorValues(_nextPrime, parameterOperator, parameterValue)
            {
                link = null
            };
        }

        // Either branch above stored _nextPrime in the new node, so this returns that same prime
        // before advancing it.
        int result   = _nextPrime;
        _nextPrime   = ConditionsOps.GetNextPrime(_nextPrime);
        return result;
    }
}
