/*
 * Game Center account using every OnlineAccount default unchanged.
 */
using UnityEngine;

public class OnlineAccount_GameCenter : OnlineAccount
{
}
