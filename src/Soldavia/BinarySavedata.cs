/*
 * Serializable save record of money, per-level times, scores, levels and the chosen skin.
 */
using System;

namespace Soldavia
{
    [Serializable]
    public class BinarySavedata
    {
        public int money;
        public float[,] times = new float[10, 8];
        public int[] scores = new int[10];
        public int[] lvls = new int[10];
        public string skin = "";
    }
}
