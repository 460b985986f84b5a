namespace Melvezo
{
	// 핸들러가 결과를 채워 돌려주는 메시지
	public class QueryBase : MessageBase
	{
	}
}
