/*
 * Carries Google Play purchase details: the token, order id, quantity and UTC purchase time, the
 * consumption, acknowledgement and purchase states, and an optional voiding reason and source.
 */
using System;

namespace Calrira.Droid
{
	public class CalriraGooglePurchase {
		public string PurchaseToken { get; set; }
		public string OrderId { get; set; }
		public int Quantity { get; set; }
		public DateTime PurchaseTimeUtc { get; set;}
		public ConsumptionState ConsumptionState { get; set; }
		public AcknowledgementState AcknowledgementState { get; set; }
		public PurchaseState PurchaseState { get; set; }
		public VoidedReason? VoidedReason { get; set; }
		public VoidedSource? VoidedSource { get; set; }
		public PurchaseType PurchaseType { get; set;}
	}
}
