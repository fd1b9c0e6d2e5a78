// The back end: initialized from the Fuota parameter, then running until stopped (Ctrl+C or SIGTERM).
using BeldeFen;
using BeldeFen.VerneMq;
using DrariRen.DataAccess;
using DrariRen.Database;
using DrariRen.Tasks;
using FuotaPlatformEngine.Init;
using PrirerenStdDatabase.Init;
using PrirerenStdDatabase;
using PrirerenStdDatabase.Mapping;
using PrirerenStdDatabase.Schedulers;

Initializer.Initialize(new FuotaInitializeParameter());
// The MQTT broker reads its clients' logins and topic rights from this collection of the local MongoDB.
IdbMapper.Instance.MapEntity(typeof(VerneMqRbacEntity), VerneMqRbacEntity.DefaultTableName, IdbFactory.Instance.LocalMongoContext);
MqttRbacFactory.Instance.SetController(new VerneMqRbacController());
// The SIM cards in the local MongoDB, their consumption refreshed from the carrier over each hour.
MvnoDatabaseFactory.UseMapMvnoEntities(IdbFactory.Instance.LocalMongoContext);
new Scheduler().Add(new UpdateConsumptionTask(TimeSpan.FromHours(1), new SimProvider()), new Progress<PrirerenStd.SystemExt.Utils.ExecutionProgress>(Console.WriteLine));
Console.WriteLine("Back end started");
await Task.Delay(Timeout.Infinite);
