/// <summary>
/// Describes what is exchanged for gold nuggets: either a money type or a farm resource, with
/// ExchangeType deciding which field counts. EncodeToShort puts the exchange type in the low byte
/// and the chosen value in the high byte, and DecodeFromShort reverses this. The unchosen field is
/// left at its constructor or default value. Rates come from GameGlobals, and only money exchanges
/// can report an inverse rate. For example, Resource (1) with resource value 5 encodes as 1 + (5
/// &lt;&lt; 8) = 1281, which decodes back to the same pair.
/// </summary>
public struct GoldExchangeData
{
	public enum ExchangeTypes
	{
		Money,
		Resource
	}

	public ExchangeTypes ExchangeType;

	public MoneyTypes MoneyType;

	public FarmResourceType ResourceType;

	public GoldExchangeData(MoneyTypes moneyType)
	{
		MoneyType = moneyType;
		ResourceType = FarmResourceType.Unused;
		ExchangeType = ExchangeTypes.Money;
	}

	public GoldExchangeData(FarmResourceType resourceType)
	{
		MoneyType = MoneyTypes.Coins;
		ResourceType = resourceType;
		ExchangeType = ExchangeTypes.Resource;
	}

	public short EncodeToShort()
	{
		byte typeByte = (byte)ExchangeType;
		byte valueByte;
		switch (ExchangeType)
		{
		default:
			valueByte = (byte)MoneyType;
			break;
		case ExchangeTypes.Resource:
			valueByte = (byte)ResourceType;
			break;
		}
		return (short)(typeByte + (valueByte << 8));
	}

	public static GoldExchangeData DecodeFromShort(short value)
	{
		byte typeByte = (byte)(value & 0xFF);
		byte valueByte = (byte)(((int)value & 0xFF00) >> 8);
		GoldExchangeData result = default(GoldExchangeData);
		result.ExchangeType = (ExchangeTypes)typeByte;
		if (result.ExchangeType == ExchangeTypes.Money)
		{
			result.MoneyType = (MoneyTypes)valueByte;
		}
		else
		{
			result.ResourceType = (FarmResourceType)valueByte;
		}
		return result;
	}

	public string GetSnippet()
	{
		if (ExchangeType == ExchangeTypes.Money)
		{
			return FarmHelper.FormatMoneyType(MoneyType);
		}
		return ResourceType.GetSnippet();
	}

	public int GetExchangeRate(out bool inverseRate)
	{
		if (ExchangeType == ExchangeTypes.Money)
		{
			return GameGlobals.GetGoldNuggetExchangeRate(MoneyType, out inverseRate);
		}
		inverseRate = false;
		return GameGlobals.GetGoldNuggetExchangeRate(ResourceType);
	}
}
