namespace Catastrophe
{
	/// <summary>What a ticker starts from: the cat's static data and the values read from it.</summary>
	public class TickerInit
	{
		public CatData catData;
		public string name;
		public ActorID thisActorID;
		public bool flying;
		public float multiWeight;
		public float normalDamage;
		public float normalAttackDelay;

		public TickerInit(CatData catData)
		{
			this.catData = catData;
			name = catData.name;
			thisActorID = catData.actorID;
			flying = catData.IsFlying;
			multiWeight = catData.multiWeight;
			normalDamage = catData.normalDamage;
			normalAttackDelay = catData.attackDelay;
		}
	}
}
