/*
 * Produces MongoDB ObjectId strings: fresh random ones, fixed ones built from a class index and an
 * instance index, and ObjectIds parsed from strings. It keeps no state, so Clear does nothing.
 */
using System;
using PrirerenStdDatabase.Interfaces;
using MongoDB.Bson;


namespace NormeVan.Idb
{
	public class IdbGeneratorMongoDb : IIdbGenerator
	{
		public string GenerateNewId(Type entityType = null)
		{
			return ObjectId.GenerateNewId().ToString();
		}

		public string MakeId(int classIndex, int instanceIndex)
		{
			return ObjectId.Parse($"5a53665b{classIndex:x6}caca{instanceIndex:x6}").ToString();
		}

		public object ConvertId(string stringId)
		{
			return ObjectId.Parse(stringId);
		}

		public void Clear()
		{
		}
	}
}
