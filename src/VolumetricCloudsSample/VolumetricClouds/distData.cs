/*
 * Pairs an index or a string key with a distance so that entries can be sorted farthest first.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Design;
using Microsoft.Xna.Framework.Input;

namespace VolumetricCloudsSample.VolumetricClouds
{
   public class distData : IComparer<distData>
   {
      public int idx;
      public float dist;
      public string key;

      public distData() {}      

      public distData(int idx, float dist) 
      {
         this.idx = idx;
         this.dist = dist;
      }

      public distData(string key, float dist)
      {
         this.key = key;
         this.dist = dist;
      }

      /// <summary>
      /// Throws if either argument is null.
      /// </summary>
      public int Compare(distData x, distData y)
      {
         // Sorts in descending order of dist, farthest first.
         return y.dist.CompareTo(x.dist);
      }

      /// <summary>
      /// Returns the squared distance: (0,0,0) to (3,4,0) gives 25. Squaring keeps the order of the
      /// true distances, so sorting on this value gives the same order.
      /// </summary>
      public float Distance(Vector3 v1, Vector3 v2)
      {
         Vector3 dif = v2 - v1;

         float d = dif.Length();

         d = d * d;

         return d;
      }

   }
}
