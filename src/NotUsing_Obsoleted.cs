/// <summary>
/// Has no members.
/// </summary>
class NotUsing_Obsoleted
{
}
