// Stand-in for DirXObjects.ServiceCollection, a helper of the maker's engine library: the three helpers the game calls.
using System;
using System.Collections.Generic;
using Microsoft.DirectX;

namespace DirXObjects
{
    public class ServiceCollection
    {
        private Random ra1 = new Random();

        public Vector3 CrossProduct(Vector3 a, Vector3 b)
        {
            return Vector3.Cross(a, b);
        }

        // Index of a pick weighted by the list's values; -1 when no weight is positive.
        public int SelectFromProbList(List<int> weights)
        {
            int sum = 0;
            foreach (int w in weights)
                if (w > 0) sum += w;
            if (sum <= 0)
                return -1;
            int pick = ra1.Next(sum);
            for (int i = 0; i < weights.Count; i++)
            {
                if (weights[i] <= 0)
                    continue;
                if (pick < weights[i])
                    return i;
                pick -= weights[i];
            }
            return -1;
        }

        // Splits src after the last space at or before max: line takes the head, rest the remainder.
        public void ParseLongStr(string src, ref string line, ref string rest, int max)
        {
            line = src;
            rest = "";
            if (src.Length > max)
            {
                int i = max;
                while (i > 0 && src[i] != ' ')
                    i--;
                if (i == 0 && src[0] != ' ') i = max - 1;
                i++;
                rest = src.Substring(i);
                line = src.Substring(0, i);
            }
        }
    }

    public enum PartInMesh { ALL = 0, HED = 1 }

    public class Modifier
    {
        public enum ModifierType { DEP_SEED = -1 }     // solves every dependency
        public enum ModifierParam { SET_PARAM = 0 }
        public enum ModifierSystem { SYS_NPR = 0 }

        public int ind;
        public int val;
        public int min_val, max_val = 100;

        public void Randomize(int seed)
        {
            val = new Random(seed).Next(min_val, max_val + 1);
        }
    }
}
