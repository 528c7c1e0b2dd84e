/*
 * IDRPayload is a message payload carrying a subtype byte, three flags and six lists of long
 * values. initPayloadFromStream decodes these from the payload input stream, and syncPayload
 * encodes them back to the payload output stream once. Subtype 3 carries only the subtype byte;
 * every other subtype carries the flags and then tagged list entries. Each list entry is one byte
 * whose category and list-type bits name the target list, followed by a long. The copy constructor
 * backs the three clone variants, and the property-map methods expose the fields through
 * IIDRHandle_Fields keys.
 */
namespace Welrano.Client.Mgram.V26 {

  using System;
  using System.Collections;

  internal sealed class IDRPayload : DefaultPayload, IIDRHandle {
    public byte getSubType() {
      return m_subType;
    }

    public void setSubType(byte val) {
      m_subType = val;
    }

    public bool getMore() {
      return m_more;
    }

    public void setMore(bool val) {
      m_more = val;
    }

    public bool getSenderHasDoubt() {
      return m_senderHasDoubt;
    }

    public void setSenderHasDoubt(bool val) {
      m_senderHasDoubt = val;
    }

    public bool getResponseRequired() {
      return m_responseRequired;
    }

    public void setResponseRequired(bool val) {
      m_responseRequired = val;
    }

    public ArrayList getUGAPubSub() {
      return m_ugaPubSub;
    }

    public void setUGAPubSub(ArrayList val) {
      m_ugaPubSub = val;
    }

    public ArrayList getUGAPTP() {
      return m_ugaPTP;
    }

    public void setUGAPTP(ArrayList val) {
      m_ugaPTP = val;
    }

    public ArrayList getDNRPubSub() {
      return m_dnrPubSub;
    }

    public void setDNRPubSub(ArrayList val) {
      m_dnrPubSub = val;
    }

    public ArrayList getDNRPTP() {
      return m_dnrPTP;
    }

    public void setDNRPTP(ArrayList val) {
      m_dnrPTP = val;
    }

    public ArrayList getPREQ() {
      return m_preq;
    }

    public void setPREQ(ArrayList val) {
      m_preq = val;
    }

    public ArrayList getPREP() {
      return m_prep;
    }

    public void setPREP(ArrayList val) {
      m_prep = val;
    }

    private bool m_more;
    private bool m_senderHasDoubt;
    private bool m_responseRequired;
    private byte m_subType;
    /// <summary>
    /// The list elements must be boxed long values, because syncPayload unboxes each one with a
    /// cast to long.
    /// </summary>
    private ArrayList m_dnrPubSub;
    private ArrayList m_dnrPTP;
    private ArrayList m_ugaPubSub;
    private ArrayList m_ugaPTP;
    private ArrayList m_preq;
    private ArrayList m_prep;
    /// <summary>
    /// Once true, syncPayload returns at once, so a later call writes nothing more to the stream.
    /// </summary>
    internal bool m_syncd = false;

    public IDRPayload(Mgram m) : base(m) {
    }

    /// <summary>
    /// The lists are copied by reference, so the new payload and the source share the same
    /// ArrayList instances.
    /// </summary>
    public IDRPayload(IDRPayload payload, Mgram m) : base(payload, m) {
      m_more = payload.m_more;
      m_senderHasDoubt = payload.m_senderHasDoubt;
      m_responseRequired = payload.m_responseRequired;
      m_subType = payload.m_subType;
      m_dnrPubSub = payload.m_dnrPubSub;
      m_dnrPTP = payload.m_dnrPTP;
      m_ugaPubSub = payload.m_ugaPubSub;
      m_ugaPTP = payload.m_ugaPTP;
      m_preq = payload.m_preq;
      m_prep = payload.m_prep;
    }

    public override Object Clone(Mgram m) {
      IDRPayload idrp = new IDRPayload(this,m);
      cloneInternalData(idrp);
      return idrp;
    }

    public override Object shallowClone(Mgram m) {
      IDRPayload idrp = new IDRPayload(this,m);
      shallowCloneInternalData(idrp);
      return idrp;
    }

    public override Object protectedClone(Mgram m) {
      // protectAll runs on this instance before the copy is built.
      protectAll();
      IDRPayload idrp = new IDRPayload(this,m);
      protectedCloneInternalData(idrp);
      return idrp;
    }

    internal override protected void initPayloadFromStream(System.IO.Stream inStr, StreamUtilCounter sc) {
      base.initPayloadFromStream(inStr, sc);
      ISonicDataInput sdo = getPayloadInputStreamHandle();
      // The flags are reset before reading. For subtype 3 the lists are left as they were, not
      // cleared.
      m_more = false;
      m_senderHasDoubt = false;
      m_responseRequired = false;
      m_subType = sdo.ReadByte();
      if(m_subType == 3) {
        return;
      }
      // After the three flags, the rest of the stream is read as a run of (byte, long) pairs.
      m_more = sdo.ReadBoolean();
      m_senderHasDoubt = sdo.ReadBoolean();
      m_responseRequired = sdo.ReadBoolean();
      m_dnrPubSub = new ArrayList();
      m_dnrPTP = new ArrayList();
      m_ugaPubSub = new ArrayList();
      m_ugaPTP = new ArrayList();
      m_preq = new ArrayList();
      m_prep = new ArrayList();
      // The loop has no count or end marker. It stops only when a read throws IOException, which
      // the catch below swallows, so every pair up to the end of the stream is kept.
      try {
        while(true) {
          byte b = sdo.ReadByte();
          long c = sdo.ReadInt64();
          // In the point-to-point category, any list type other than DNR goes to m_ugaPTP.
          if((b & MgramConstants.MASK_CATEGORY) == MgramConstants.MASK_PTP_VAL) {
            if((b & MgramConstants.MASK_LIST_TYPE) == MgramConstants.MASK_DNR_VAL) {
              m_dnrPTP.Add(c);
            } else {
              m_ugaPTP.Add(c);
            }
          }
          else {
            // In the pub/sub category, an entry whose list type matches none of the four values is
            // read but dropped.
            if((b & MgramConstants.MASK_LIST_TYPE) == MgramConstants.MASK_DNR_VAL) {
              m_dnrPubSub.Add(c);
            } else if((b & MgramConstants.MASK_LIST_TYPE) == MgramConstants.MASK_UGA_VAL) {
              m_ugaPubSub.Add(c);
            } else if((b & MgramConstants.MASK_LIST_TYPE) == MgramConstants.MASK_PREQ_VAL) {
              m_preq.Add(c);
            } else if((b & MgramConstants.MASK_LIST_TYPE) == MgramConstants.MASK_PREP_VAL) {
              m_prep.Add(c);
            }
          }
        }
      }
      catch(System.IO.IOException) {
      }
    }

    internal override protected void syncPayload() {
      // Repeated calls are ignored, so the payload is written only once.
      if(m_syncd) {
        return;
      }
      ISonicDataOutput sdo = getPayloadOutputStreamHandle();
      IEnumerator itr = null;
      byte categoryByte = 0;
      long longVal = 0;
      try {
        // The subtype is written first, mirroring the order in which initPayloadFromStream reads
        // it.
        sdo.Write(m_subType);
        if(m_subType == 3) {
          base.syncPayload();
          m_syncd = true;
          return;
        }
        // The flags follow in the same order the reader expects: more, sender-has-doubt,
        // response-required.
        sdo.Write(m_more);
        sdo.Write(m_senderHasDoubt);
        sdo.Write(m_responseRequired);
        // Null or empty lists write nothing. Each element is written as a tag byte and then the
        // long. For example, a DNR pub/sub list [5, 7] writes the tag, 5, the tag again, then 7.
        if( m_dnrPubSub != null && m_dnrPubSub.Count > 0 ) {
          itr = m_dnrPubSub.GetEnumerator();
          categoryByte = 
            (byte)(MgramConstants.MASK_PUBSUB_VAL | MgramConstants.MASK_DNR_VAL);
          while(itr.MoveNext()) {
            // The cast throws InvalidCastException if an element is not a boxed long.
            longVal = (long)(itr.Current);
            sdo.Write(categoryByte);
            sdo.Write(longVal);
          }
        }
        if( m_dnrPTP != null && m_dnrPTP.Count > 0 ) { 
          itr = m_dnrPTP.GetEnumerator();
          categoryByte = 
            (byte)(MgramConstants.MASK_PTP_VAL | MgramConstants.MASK_DNR_VAL);
          while(itr.MoveNext()) {
            longVal = (long)(itr.Current);
            sdo.Write(categoryByte);
            sdo.Write(longVal);
          }
        }
        if( m_ugaPubSub != null && m_ugaPubSub.Count > 0 ) {
          itr = m_ugaPubSub.GetEnumerator();
          categoryByte = 
            (byte)(MgramConstants.MASK_PUBSUB_VAL | MgramConstants.MASK_UGA_VAL);
          while(itr.MoveNext()) {
            longVal = (long)(itr.Current);
            sdo.Write(categoryByte);
            sdo.Write(longVal);
          }
        }
        if( m_ugaPTP != null && m_ugaPTP.Count > 0 ) {
          itr = m_ugaPTP.GetEnumerator();
          categoryByte = 
            (byte)(MgramConstants.MASK_PTP_VAL | MgramConstants.MASK_UGA_VAL);
          while(itr.MoveNext()) {
            longVal = (long)(itr.Current);
            sdo.Write(categoryByte);
            sdo.Write(longVal);
          }
        }
        // PREQ and PREP entries are tagged with the pub/sub category, which routes them to the
        // pub/sub branch of the reader.
        if( m_preq != null && m_preq.Count > 0 ) {
          itr = m_preq.GetEnumerator();
          categoryByte = 
            (byte)(MgramConstants.MASK_PUBSUB_VAL | MgramConstants.MASK_PREQ_VAL);
          while(itr.MoveNext()) {
            longVal = (long)(itr.Current);
            sdo.Write(categoryByte);
            sdo.Write(longVal);
          }
        }
        if( m_prep != null && m_prep.Count > 0 ) { 
          itr = m_prep.GetEnumerator();
          categoryByte = 
            (byte)(MgramConstants.MASK_PUBSUB_VAL | MgramConstants.MASK_PREP_VAL);
          while(itr.MoveNext()) {
            longVal = (long)(itr.Current);
            sdo.Write(categoryByte);
            sdo.Write(longVal);
          }
        }
      }
      catch(System.IO.IOException) {
      }
      // This point is reached even if an IOException was swallowed above, so the payload is marked
      // synced and base.syncPayload still runs.
      m_syncd = true;
      base.syncPayload();
    }

    public override IIDRHandle getIDRHandle() {
      return this;
    }

    /// <summary>
    /// Builds a one-line description of the payload. For subtype 3 the result is only "subtype=3".
    /// </summary>
    public String summaryString() {
      System.Text.StringBuilder sb = new System.Text.StringBuilder();
      sb.Append("subtype=" + getSubType());
      if(m_subType == 3) {
        return sb.ToString();
      }
      // The booleans print as True or False. A subtype-1 payload with one DNR point-to-point list
      // gives something like "subtype=1, senderDoubt=False, more=True, resp required:False,
      // dnrPTP=5,7".
      sb.Append(", senderDoubt=" + getSenderHasDoubt() + ", more=" + getMore() + ", resp required:"
                + getResponseRequired());
      // Null or empty lists are left out of the summary.
      if( m_dnrPubSub != null && m_dnrPubSub.Count != 0) {
        sb.Append(", dnrPubSub=" + dumpList(m_dnrPubSub));
      }
      if( m_dnrPTP != null && m_dnrPTP.Count != 0) {
        sb.Append(", dnrPTP=" + dumpList(m_dnrPTP));
      }
      if( m_ugaPubSub != null && m_ugaPubSub.Count != 0) {
        sb.Append(", ugaPubSub=" + dumpList(m_ugaPubSub));
      }
      if( m_ugaPTP != null && m_ugaPTP.Count != 0) {
        sb.Append(", ugaPTP=" + dumpList(m_ugaPTP));
      }
      if( m_preq != null && m_preq.Count != 0) {
        sb.Append(", preq=" + dumpList(m_preq));
      }
      if( m_prep != null && m_prep.Count != 0) {
        sb.Append(", prep=" + dumpList(m_prep));
      }
      return sb.ToString();
    }

    /// <summary>
    /// Joins the elements' string forms with commas, for example [5, 7] becomes "5,7". A null or
    /// empty list gives an empty string.
    /// </summary>
    private string dumpList(ArrayList l) {
      if(l == null || l.Count == 0) {
        return "";
      }
      System.Text.StringBuilder sb = new System.Text.StringBuilder();
      IEnumerator itr = l.GetEnumerator();
      while(itr.MoveNext()) {
        // A comma is added before every element except the first, judged by whether the builder
        // already has text.
        if(sb.Length != 0) {
          sb.Append(",");
        }
        sb.Append(itr.Current);
      }
      return sb.ToString();
    }

    public override Hashtable getPayloadProperties() {
      // Starts from the base class map and adds eight IDR entries to it.
      Hashtable map = base.getPayloadProperties();
      MsgSupport.PutElement(map, IIDRHandle_Fields.IIDR_DNR_PTP, getDNRPTP());
      MsgSupport.PutElement(map, IIDRHandle_Fields.IIDR_DNR_PUB_SUB, getDNRPubSub());
      MsgSupport.PutElement(map, IIDRHandle_Fields.IIDR_MORE, getMore());
      MsgSupport.PutElement(map, IIDRHandle_Fields.IIDR_RESPONSE_REQUIRED, getResponseRequired());
      MsgSupport.PutElement(map, IIDRHandle_Fields.IIDR_SENDER_HAS_DOUBT, getSenderHasDoubt());
      MsgSupport.PutElement(map, IIDRHandle_Fields.IIDR_SUB_TYPE, getSubType());
      MsgSupport.PutElement(map, IIDRHandle_Fields.IIDR_UGA_PTP, getUGAPTP());
      MsgSupport.PutElement(map, IIDRHandle_Fields.IIDR_UGA_PUB_SUB, getUGAPubSub());
      return map;
    }

    public override void setPayloadProperties(Hashtable map) {
      base.setPayloadProperties(map);
      // A missing list key yields null, which is passed to the setter as is. A present list value
      // must be a MsgSupport.ListCollectionSupport, or the cast throws.
      setDNRPTP((MsgSupport.ListCollectionSupport)map[IIDRHandle_Fields.IIDR_DNR_PTP]);
      setDNRPubSub((MsgSupport.ListCollectionSupport)map[IIDRHandle_Fields.IIDR_DNR_PUB_SUB]);
      // The flag entries and the subtype entry must be present as a boxed bool or byte, because
      // unboxing a missing (null) entry throws.
      setMore((bool)map[IIDRHandle_Fields.IIDR_MORE]);
      setResponseRequired((bool)map[IIDRHandle_Fields.IIDR_RESPONSE_REQUIRED]);
      setSenderHasDoubt((bool)map[IIDRHandle_Fields.IIDR_SENDER_HAS_DOUBT]);
      setSubType((byte)map[IIDRHandle_Fields.IIDR_SUB_TYPE]);
      setUGAPTP((MsgSupport.ListCollectionSupport)map[IIDRHandle_Fields.IIDR_UGA_PTP]);
      setUGAPubSub((MsgSupport.ListCollectionSupport)map[IIDRHandle_Fields.IIDR_UGA_PUB_SUB]);
    }

  }
}
