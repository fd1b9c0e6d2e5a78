/*
 * Generates repeatable ObjectId strings for tests from a class index and a per-class counter. Both
 * are static dictionaries shared by every instance until Clear empties them, after which numbering
 * restarts at 1.
 */
using System;
using System.Collections.Generic;
using PrirerenStd.SystemExt;
using PrirerenStdDatabase.Interfaces;
using MongoDB.Bson;

namespace NormeVan.Idb
{
	public class UnitTestIdbGeneratorMongoDb : IIdbGenerator
	{
		/// <summary>
		/// Maps an entity type to its class index; unmapped types and a null entity type all share
		/// index 0.
		/// </summary>
		public static Dictionary<Type, int> ClassIndexes = new();
		public static readonly Dictionary<int, int> LastGeneratedIndexes = new();

		public string GenerateNewId(Type entityType = null)
		{
			int classIndex = entityType != null ? ClassIndexes.GetValueOrDefault(entityType, 0) : 0;
			int lastGeneratedIndex = LastGeneratedIndexes.GetOrAdd(classIndex, () => 0) + 1;
			LastGeneratedIndexes[classIndex] = lastGeneratedIndex;
			
			return MakeId(classIndex, lastGeneratedIndex);
		}

		public string MakeId(int classIndex, int instanceIndex)
		{
			// Raising the counter to an explicitly made index stops GenerateNewId from repeating
			// it. For example, after MakeId(2, 5) on fresh state, the next id for class 2 uses
			// instance 6.
			if (LastGeneratedIndexes.GetOrAdd(classIndex, () => 0) < instanceIndex)
			{
				LastGeneratedIndexes[classIndex] = instanceIndex;
			}
			
			return ObjectId.Parse($"5a53665b{classIndex:x6}caca{instanceIndex:x6}").ToString();
		}

		public object ConvertId(string stringId)
		{
			return ObjectId.Parse(stringId);
		}

		public void Clear()
		{
			LastGeneratedIndexes.Clear();
			ClassIndexes.Clear();
		}
	}
}
