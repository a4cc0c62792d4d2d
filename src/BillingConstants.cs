/*
 * Error codes that BillingCustomWrapper passes to OnProductBuyCompleted when a purchase cannot
 * start.
 */
using UnityEngine;

public class BillingConstants
{
	public const string ERROR_GENERAL = "@ER#gen";
	public const string ERROR_RESTORE_OFFER = "@ER#reo";
}
