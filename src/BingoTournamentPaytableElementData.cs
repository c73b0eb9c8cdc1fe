/// <summary>
/// Pairs a paytable key with its point value and sorts the key into PointTypeEnum by exact,
/// case-sensitive match against the member names. Any other key, including null, becomes
/// UNEXPECTED. Key keeps the raw string either way.
/// </summary>
public class BingoTournamentPaytableElementData
{
	public string Key;
	public long Value;
	public enum PointTypeEnum
	{
		PRIZE_ONE_LINE,
		PRIZE_TWO_LINE,
		PRIZE_LOCOBINGO,
		PRIZE_BINGO,
		BUY_CARD,
		DAUB_NUMBER,
		BUY_CARD_MAX,
		GIFT_CARD,
		UNEXPECTED
	}
	
	public PointTypeEnum Type;
	
	public BingoTournamentPaytableElementData(string key, long value)
	{
		Key = key;
		Value = value;
		switch(key) {
		case "PRIZE_ONE_LINE": 
			Type = PointTypeEnum.PRIZE_ONE_LINE; 
			break;
		case "PRIZE_TWO_LINE":
			Type = PointTypeEnum.PRIZE_TWO_LINE; 
			break;
		case "PRIZE_LOCOBINGO":
			Type = PointTypeEnum.PRIZE_LOCOBINGO; 
			break;
		case "PRIZE_BINGO": 
			Type = PointTypeEnum.PRIZE_BINGO; 
			break;
		case "BUY_CARD":
			Type = PointTypeEnum.BUY_CARD; 
			break;
		case "DAUB_NUMBER": 
			Type = PointTypeEnum.DAUB_NUMBER; 
			break;
		case "BUY_CARD_MAX": 
			Type = PointTypeEnum.BUY_CARD_MAX; 
			break;
		case "GIFT_CARD": 
			Type = PointTypeEnum.GIFT_CARD; 
			break;
		default:
			Type = PointTypeEnum.UNEXPECTED;
			break;
		}
	}
}
