/*
 * Returns a new IdbContextImplementation on each call for two MongoDB setups. Both use the same
 * class mapper and context types. They differ only in the id generator: the unit-test setup issues
 * counter-based ids instead of ObjectId.GenerateNewId.
 */
using PrirerenStdDatabase.Context;

namespace NormeVan.Idb
{
	public static class IdbMongoFactory
	{
		public static IdbContextImplementation Implementation
		{
			get
			{
				return new IdbContextImplementation
				{
					ClassMapperType = typeof(IdbClassMapperMongoDb),
					ContextType = typeof(IdbContextMongoDb),
					GeneratorType = typeof(IdbGeneratorMongoDb)
				};
			}
		}

		public static IdbContextImplementation UnitTestImplementation
		{
			get
			{
				return new IdbContextImplementation
				{
					ClassMapperType = typeof(IdbClassMapperMongoDb),
					ContextType = typeof(IdbContextMongoDb),
					GeneratorType = typeof(UnitTestIdbGeneratorMongoDb)
				};
			}
		}
	}
}
