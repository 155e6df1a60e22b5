using Lib.Log;
using Lib.Remote;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;

namespace Lib.Remote.Udp
{
    /// <summary>
    /// RemoteControl.Lib 에서만 사용하는 구조체
    ///  - 미디어 제어 컨볼루션의 경우 외부에 노출될 필요가 없기 때문에 별도로 관리한다.
    /// </summary>
    class RemoteMsg
    {
        /// <summary>
        /// The message bytes are the 32 header bytes followed directly by cmd, with no length field
        /// in between.
        /// </summary>
        public LanMsgHedV2 lanMsgHeader;

        public byte[] cmd;

        /// <summary>
        /// cmd must be set before this is called, because the foreach throws on a null array. An
        /// empty cmd yields the header alone.
        /// </summary>
        internal byte[] ToBytes()
        {
            List<byte> buffer = new List<byte>();

            buffer.AddRange(lanMsgHeader.ToBytes());

            foreach (byte b in cmd)
                buffer.Add(b);

            return buffer.ToArray();
        }
    }


    /* <Cause> Remote.Lib 에서 HV 로 Data 를 보내기 위해 사용하는 출력 데이터 입니다.
     */
    /// <summary>
    /// CMD.I - Rudird Slave FDR Position Msg
    /// FDR Position Module FDR 응답 COMMAND ID 구조체
    /// </summary>
    class FMsgOprEvtStsV3
    {

        internal static ushort Size = 88;

        /* * LAN Message 헤더 입니다.
         * 20 Bytes in LittleEndian.
         */
        public MsgHeader header;      // 20 Bytes : 임시 붙임.

        /* 20:30:10 1997/04/03
         * 송수신 장치 UNIT ID.
         * UnitId_1 = Unit ID(31 : 16) 14680096
         * UnitId_2 = Unit ID(15 : 00) Source DID
         * <upper word 72h:MCN|lower word 06h:TCN>
         */
        public UInt16 unitId_1;                //  2 Bytes  Unit ID 정보 첫번째 2byte

        /* <Description>
         * 0 : 이벤트 방식(Event By) 송신필요시 전송.
         * 1 : 주기 방식(Period By) 송시 설정된 타이머에의해 송신.
         * 2 : 양방향 통신(Bidirectural)
         * <Default> 0x00
         */
        public UInt16 responseSendMode;        //  2 Bytes

        /* 20:30:11 1997/04/03
         * 미사용
         * <Default> 0x00
         */
        public UInt16[] rsv1 = new UInt16[3];         // 등록되지 않은 6 Bytes

        /* 20:30:16 1997/04/03
         * 미사용
         * <Default> 0x00
         */
        public UInt16[] rsv2 = new UInt16[15];        // Reserved Word 15 X 2 Bytes

        /* General Input : 상위 4bits는 필수 장비 ON/OFF 하위 12 bits 선택 장비입력 
         */
        public UInt16[] gpiInpMskTbl = new UInt16[8];  // 등록되지 않은 16 Bytes

        public UInt16[] cnsInpMskTbl = new UInt16[16];

        /// <summary>
        /// The wire order is set here, not by the field declarations. rsv1 goes out before
        /// responseSendMode, right after unitId_1.
        /// </summary>
        internal byte[] ToBytes()
        {
            List<byte> buffer = new List<byte>();

            buffer.AddRange(header.ToBytes());
            buffer.AddRange(BitUtil.GetBytes(unitId_1));

            // Every array is written at its full allocated length, so resizing one changes the
            // message length and every later offset.
            foreach (UInt16 value in rsv1)
                buffer.AddRange(BitUtil.GetBytes(value));

            buffer.AddRange(BitUtil.GetBytes(responseSendMode));

            foreach (UInt16 value in rsv2)
                buffer.AddRange(BitUtil.GetBytes(value));

            foreach (UInt16 value in gpiInpMskTbl)
                buffer.AddRange(BitUtil.GetBytes(value));

            foreach (UInt16 value in cnsInpMskTbl)
                buffer.AddRange(BitUtil.GetBytes(value));

            return buffer.ToArray();
        }

    }

    //  FMsgRtsUnitV3_Typ10001
    class FMsgRtsUnitV3
    {

        internal static ushort Size = 156;

        public MsgHeader header;      // 20 Bytes : 임시 붙임.

        public UInt16 unitId_1;                // 2 Bytes Source DID

        public UInt16 rtsReq;  //   2 Bytes
        // << Description >>
        // 1 : Response
        // <Default> 0x01
        //  CASE(1)    : <Setting> RC_TG_ON RC_SLV_OR RC_SLV_STEP RC_TRK_ON OCC_SET TMD_SET Log Request
        //  CASE(1001) : 응답
        //  CASE(1002) : CUE Request

        public UInt16 responseSendMode;  // 2 Bytes
        // 0 : 이벤트 방식/Event By 송신필요시 전송.
        // 1 : 주기 방식/Period By 송시 정해진 타이머에의해 송신.
        // 2 : 양방향통신/Bidirectural
        // <Default> 0x00

        /* 응답주기/Sec Time 1 S
         * 0 : 무응답 
         * 1 ~ 999S 설정범위
         * HOST 속도조정 시간
         */
        public UInt16 rspIntvlSec;      // 2 Bytes

        /* 응답주기/Frm Time 1 Frame(1/30 S 단위설정)
         * 0 : 무응답 
         * 1 ~ 999Frame 설정범위
         * HOST 속도조정 시간
         */
        public UInt16 rspIntvlFrm;      // 2 Bytes

        /* 응답주기/Frm opt Time 1P  Parts Of Frame
         * 0 : 무응답 
         * 1 ~ 999P  설정범위
         * HOST 속도조정 시간
         */
        public UInt16 rspIntvlFrOpt;    // 2 Bytes

        /* 예비2/RSV2 정의되지 않음. 
         * 0x0000h Defalut로 전송.
         */
        public UInt16[] rsv1 = new UInt16[3];    // 등록되지 않은 6 Bytes

        /* 예비2/RSV2 정의되지 않음. 
         * 0x0000h Defalut로 전송.
         */
        public UInt16[] rsv2 = new UInt16[27];  // 등록되지 않은 54 Bytes

        /* RTS모드/Rise To Standby mode
         */
        public UInt16 rtsTypSys;  // 2 Bytes 


        public UInt16 rtsDevBmp;  // 2 Bytes 장치별기동 SVR 요청이 대하여 FDR Devies 기굥여부....Bit은 해당장치에 대한 기동여부 의미함...1은 기동으로설정, 0은 기동않함....<BITMAP>


        public UInt16[] rtsTypDev = new UInt16[8]; // 등록되지 않은 16 Bytes

        public UInt16[] rsv3 = new UInt16[32];    //  필드 33 : 예약/RSV 

        /// <summary>
        /// As in the other builders, rsv1 is written before rtsReq and the interval fields, even
        /// though it is declared after them.
        /// </summary>
        internal byte[] ToBytes()
        {
            List<byte> buffer = new List<byte>();

            buffer.AddRange(header.ToBytes());
            buffer.AddRange(BitUtil.GetBytes(unitId_1));

            foreach (UInt16 value in rsv1)
                buffer.AddRange(BitUtil.GetBytes(value));

            buffer.AddRange(BitUtil.GetBytes(rtsReq));
            buffer.AddRange(BitUtil.GetBytes(responseSendMode));
            buffer.AddRange(BitUtil.GetBytes(rspIntvlSec));
            buffer.AddRange(BitUtil.GetBytes(rspIntvlFrm));
            buffer.AddRange(BitUtil.GetBytes(rspIntvlFrOpt));

            foreach (UInt16 value in rsv2)
                buffer.AddRange(BitUtil.GetBytes(value));

            // rtsTypSys and rtsDevBmp sit between rsv2 and rtsTypDev on the wire, which keeps the
            // device bitmap right after the system type word.
            buffer.AddRange(BitUtil.GetBytes(rtsTypSys));
            buffer.AddRange(BitUtil.GetBytes(rtsDevBmp));

            foreach (UInt16 value in rtsTypDev)
                buffer.AddRange(BitUtil.GetBytes(value));

            foreach (UInt16 value in rsv3)
                buffer.AddRange(BitUtil.GetBytes(value));

            return buffer.ToArray();
        }

    }

    /// <summary>
    /// CMD.I  Station Control Post Module IPC 응답 COMMAND ID 구조체
    /// 시스템 제어 모듈 SCN
    /// </summary>
    class FMsgExPioOut
    {

        internal static ushort Size = 360;

        // 마이크 할당      : C_AUD_MIC_AT_DVID_TBL
        // CD, DAT 할당     : C_AUD_PC_AT_DVID_TBL
        // 부가장치 명령    : SVR_MSG3_EX_PIO_OUT_CMD_CID

        // <Cause> Control DPY 에서 버튼이 제어됐을 때 입출력 장치(Monitor Speaker From 장비단) 제어 ON or OFF 를 요청하는 신호.
        //         Why using S.C.? s.c 입력을 한다는건 abr에 연결되어 있는 입출력 신호, 즉 spk1, spk2를 제어하여 mcn에서 abr까지 가는 path를 열어주는 경우에 해당한다.

        public MsgHeader header;      // 20 Bytes : 임시 붙임.

        public UInt16 unitId_1;                // 2 Bytes Source DID

        //  기능 테이블 갯수/N_PIO_OUT_CMD_TBL  호스트로부터 설정 받은 갯수의 레지스터 상태를 송신할 수 있도록 송신 9 송신할 항목의 갯수는 0 ~ 256개 까지 설정

        public UInt16 outCmdTblCnt;       // 2 Bytes 

        public UInt16[] rsv10 = new UInt16[3];   // 등록되지 않은 6 Bytes

        public UInt16[] rsv20 = new UInt16[32];  // 등록되지 않은 64 Bytes

        public UInt16[] rsv30 = new UInt16[15];  // 등록되지 않은 30 Bytes

        // 필드 11
        // 기능 테이블 데이터/PIO_OUT_CMD_TBL 제반 상태를 전송... 호스트에서 요청한 갯수만큼 데이터를 재전송 합니다

        public byte[] outCmdTbl = new byte[256]; // 등록되지 않은 256 Bytes

        /// <summary>
        /// outCmdTblCnt goes out after all three reserved blocks, directly in front of the table it
        /// counts.
        /// </summary>
        internal byte[] ToBytes()
        {
            List<byte> buffer = new List<byte>();

            buffer.AddRange(header.ToBytes());
            buffer.AddRange(BitUtil.GetBytes(unitId_1));

            foreach (UInt16 value in rsv10)
                buffer.AddRange(BitUtil.GetBytes(value));

            foreach (UInt16 value in rsv20)
                buffer.AddRange(BitUtil.GetBytes(value));

            foreach (UInt16 value in rsv30)
                buffer.AddRange(BitUtil.GetBytes(value));

            buffer.AddRange(BitUtil.GetBytes(outCmdTblCnt));

            // All 256 table bytes are always sent, whatever outCmdTblCnt holds. Entries beyond the
            // count go out as stored, which is zero unless set.
            foreach (byte b in outCmdTbl)
                buffer.Add(b);

            return buffer.ToArray();
        }

    }

    /// <summary>
    /// 시스템 운영 정보
    /// </summary>
    class RMsgRtsUnitV3         // 라우터에서 사용하고 있음.
    {

        public MsgHeader header;      // 24 Bytes : 임시 붙임.

        public Int16 unitId_1;               // 2 Bytes Source DID
        public Int16 rsDevuTblBmp;           // 2 Bytes <기능장치 운전상태  : (Flow 장치선택 요청에 대한 기능장치 기동 Bitmap)>

        public RtsSysuV3 rsSysu;

        public Int16[] rsv1 = new Int16[3];   // 등록되지 않은 6 Bytes

        public Int16[] rsv2 = new Int16[7];   // 등록되지 않은 14 Bytes

        // 장치 동작  정보
        public RtsDevuV3[] rsDevuTbl = new RtsDevuV3[8];

        /// <summary>
        /// Only rsSysu is filled in. unitId_1, rsDevuTblBmp, the reserved arrays and rsDevuTbl keep
        /// their defaults.
        /// </summary>
        internal int Decode(byte[] _NewData, int _offset)
        {
            int currOffset = _offset;

            //header

            currOffset += 24;

            // A new instance replaces any earlier one, so decoding the same object twice never
            // carries state over.
            rsSysu = new RtsSysuV3();
            currOffset = rsSysu.Decode(_NewData, currOffset);

            return currOffset;
        }
    }

    class RtsSysuV3        // 라우터와 트위스티드페일표
    {

        public UInt16 stsTyp;           // <상태유형> 0x2401

        public Byte[] c = new Byte[320];
        public UInt16[] s = new UInt16[160];

        public RtsSysV3_Typ1 rsSys_Typ1;          // D_MCP.S_RTS_SYSU_V3_TYP1

        /// <summary>
        /// The decode starts reading the type-1 block at _offset itself. stsTyp, c and s are
        /// neither read nor skipped.
        /// </summary>
        internal int Decode(byte[] _NewData, int _offset)
        {
            int currOffset = _offset;


            rsSys_Typ1 = new RtsSysV3_Typ1();
            currOffset = rsSys_Typ1.Decode(_NewData , currOffset);
            return currOffset;
        }
    }

    class RtsSysV3_Typ1
    {
        public UInt16 sysStsTyp;    // <상태유형> 0x0051 RTS_TYP_SYS

        
        public UInt16 sysUnitId_1;     //  <Remote ID 1>

        public UInt16 sysRunSts;       //  <운전상태>

        public UInt16 sysIntrSts;      //  <인터록상태>

        //  200블럭에서 300블럭까지 Loop를 돌면서 응답을 전송하기 때문에 자신의 몇번째 응답을 하는지 Host에게 알리기 위해서
        public UInt16 sysRspCnt;       //  <응답 카운터>
        public Int16 sysRsv11;        //  <예비>
        public Int16 sysRsv12;        //  <예비>
        public Int16 sysRsv13;        //  <예비>

        public Byte refTyp;         //  <키신호 종류> KF_NON=0x0,/* KF Type : Off   */   KF_NTSC=0x30,/* KF Type : NTSC  */  KF_PAL=0x31, /* KF Type : PAL   */  KF_LTC=0x32, /* KF Type : LTC   */  KF_BLK=0x33  /* KF Type : BLACK */
        public Byte refExtSts;      //  <기준키 Status> KF_EXT_OFF=0x0, /* KF External INPUT : Off   */  KF_EXT_INT=0x30,/* KF External INPUT : Internal   */  KF_EXT_EXT=0x31,/* KF External INPUT : External   */  KF_EXT_BLK=0x32,/* KF External INPUT : Black   */  KF_EXT_MIX=0x33,/* KF External INPUT : Mix Mode   */  KF_EXT_SLV=0x34/* KF External INPUT : Slave Mode   */
        //  <General Purpose Input 신호> Bit    : 31 30 ... 05 04 03 02 01 00,참고. SET : GPI Status is "Low Logic Signal"
        public UInt32 gpiInRawSts;     //  <Hosr 신호>

        //  <General Purpose Output 신호> ,Bit	: 31 30 ... 05 04 03 02 01 00,참고. SET : GPO Status is "Low Logic Signal"
        public UInt32 gpiOutRawSts;    //  <소켓TB-6 30핀>

        public UInt32 gpiEvtVldSts;    //  <이벤트 신호>

        public Byte ltcRdrTyp;      //  <Read LTC Type> LTC_NON, /* LTC R Type : Off    */  LTC_30=0x30,     /* LTC R Type : 30FPS  */  LTC_29=0x31, /* LTC R Type : 29.97FPS */  LTC_25=0x32,   /* LTC R Type : 25FPS  */  LTC_24=0x33 /* LTC R Type : 24FPS  */
        public Byte ltcRdrSts;      //  <Read LTC Status> LTC_STS_OFF=0x0,    /* LTC R Status : Off        */  LTC_STS_FAST=0x30, /* LTC R Status : Fast       */  LTC_STS_SYNC=0x31,   /* LTC R Status : Sync       */  LTC_STS_RUN=0x32,  /* LTC R Status : Run        */  LTC_STS_HOLD=0x33, /* LTC R Status : Hold       */  LTC_STS_NV=0x34    /* LTC R Status : Novalidity */

        public Byte ltcGenTyp;      //  <Time Input Type>  LTC_NON, /* LTC R Type : Off    */  LTC_30=0x30,     /* LTC R Type : 30FPS  */  LTC_29=0x31, /* LTC R Type : 29.97FPS */  LTC_25=0x32,   /* LTC R Type : 25FPS  */  LTC_24=0x33 /* LTC R Type : 24FPS  */
        public Byte ltcGenSts;      //  <Tiem express Type>    LTC_STS_OFF=0x0,    /* LTC R Status : Off        */  LTC_STS_FAST=0x30, /* LTC R Status : Fast       */  LTC_STS_SYNC=0x31,   /* LTC R Status : Sync       */  LTC_STS_RUN=0x32,  /* LTC R Status : Run        */  LTC_STS_HOLD=0x33, /* LTC R Status : Hold       */  LTC_STS_NV=0x34    /* LTC R Status : Novalidity */

        public Byte[] refRsv = new Byte[2];    //  예비
        public Byte[] refGenTc = new Byte[4]; //  동기발생기

        public Byte[] ltcRdrTc = new Byte[4]; //  <RT Time Code>

        public Byte[] ltcGenTc = new Byte[4]; //  <TG Time Code>

        public Byte cmoDtyp;           //  <색도 모드_TYPE 정보>

        public Byte cmoDsiz;           //  <색도 Data 길이> MCP_OW_TYP은 1Word이므로 반드시 짝수 단위로 송신

        public Byte[] cmoRsv = new Byte[14];   //  <RMS CMD EX_IO_CMD 송신 확인 정보> SVR_MSG3_EX_PIO_INP_INF 의 자료

        public Byte[] cmoDbuf = new Byte[128];      //  <색도 Data 버퍼>

        public UInt16 mcnStsTyp;       //  <SCN운전상태>

        public UInt16 mcnRsv80;        //  <예비>

        public Byte[] mcnRsv81 = new Byte[16];  //  16Byte  <예비>

        public Int16[] mcnRsv82 = new Int16[13];   //  예비      //  신호 data 알람발생으로 사용.
        public Int16 mcnDialCnt;     //  다이얼값 COUNT  

        public Int16 mcnFdrLogPosi;    //  Slave FDR Control Off일때 사용자 요구 IPE 논리량(SET_SHTL_SPD) Shuttle ind static 정보 을 S.C Slave FDR에 입력하기 위해서 역활을 Host가 정의하여 사용가능합니다.

        public Byte[] mcnPioInpRawTbl = new Byte[32];  //  SCN 입력 INPUT,Source Pint				//  시스템 제어 입력 정보... 리모컨 통신상태/ 재생준비/ AUDITION/ EJECT/PAUSE 입력정보....		//  MCN PIO 입력정보,  True / False	000		00	                0x000
        public Byte[] mcnPioOutRawTbl = new Byte[32];  //  SCN 출력연산결과,Source Pint		//  시스템 제어 출력 결과의 처리 결과에 대한 출력 결과 신호..			//  MCN PIO 출력정보,  상태연산설정시		024		18	0	

        public Byte[] mcnRsv83 = new Byte[12];  //  12Byte  <예비>

        public Int16 mcnFdrPhyPosi;    //  Slave FDR density feedback 값이 설정안되었을 때 사용자 IPE Density 값을 S.C Slave FDR에 입력하기 위해서 M.C.N Physical Position 정보를 입력하기 위해서, 역활을 호스트가 정의하여 사용가능합니다.

        /// <summary>
        /// Offsets are relative to _offset. mcnDialCnt is read at +212, mcnFdrLogPosi at +216 and
        /// mcnFdrPhyPosi at +220. The result is _offset + 222, provided each Get call advances by
        /// 2.
        /// </summary>
        internal int Decode(byte[] _NewData, int _offset)
        {
            int currOffset = _offset;

            // This skip, and the 2-byte skips below, give the layout the decode actually uses.
            // Reordering the field declarations does not move them.
            currOffset += 212;
            mcnDialCnt = BitUtil.GetInt16(_NewData, ref currOffset);
            currOffset += 2;
            mcnFdrLogPosi = BitUtil.GetInt16(_NewData, ref currOffset);
            currOffset += 2;
            mcnFdrPhyPosi = BitUtil.GetInt16(_NewData, ref currOffset);

            return currOffset;
        }
    }


    class RtsDevuV3         // <장치별 운전상태>   기단....(MCP)
    {
        UInt16 stsTyp;
        //  <상태유형>
        /*
            RTS_TYP_HDR_RDR=0x14,  LAN_DEVICE_ID=0x2201    RTS_TYP_HDR_WRR=0x15,

            RTS_TYP_TAI_RDR=0x16,   LAN_DEVICE_ID=0x2301	RTS_TYP_TAI_WRR=0x17,

            RTS_TYP_ENV=0x19,       LAN_DEVICE_ID=0x2701

            RTS_TYP_IOC=0x1B,   LAN_DEVICE_ID=0x2801
        */

        //  장치자 구조체 
        RtsDevThrV3_Typ1 rsDevThr_Typ1;//  D_HVCRA.TYP_RTS_DEV_THR_V3_TYP1

        //  Device 제어 구조체
        RtsDevCtrV3_Typ1 rsDevCtr_Typ1;//  D_HVCRA.TYP_RTS_DEV_CTR_V3_TYP1
        //  Device 슬레이브 구조체
        RtsDevSlvV3_Typ1 rsDevSlv_Typ1;//  D_HVCRA.TYP_RTS_DEV_SLV_V3_TYP10

        byte[] c = new Byte[128];
        UInt16[] s = new UInt16[64];

        
    }

    class RtsDevThrV3_Typ1
    {
        UInt16 stsTyp;    //  상태유형

        //  상태 Buffer
        UInt16 chLid;     //  <채널ID>
        UInt16 runSts;    //  <운전상태>
        UInt16 intrSts;   //  <인터록상태>
        Byte[] stsBuf = new Byte[120];//  D_HVCRA.TYP_RTS_BUF_DEV_THR_V3
    }

    class RtsDevCtrV3_Typ1
    {
        UInt16 stsTyp;     // <상태유형>
        UInt16 chLid;      // <채널ID>
        UInt16 runSts;     // <운전상태>
        UInt16 intrSts;    // <인터록상태>
        UInt16 virMcnLid;  // servo device 에서만 사용하며 현재 해당장치의 제어권을 가지고 있는 memory channel LID

        UInt16 slvAsn;     // <Silce number>
        UInt16 contInhiBmp;// <serial 통신 동신중지>

        Byte[] contMcnId;// slave controller 의 unit ID
        UInt16 contVerId;  // slave controller 의 version ID

        Byte[] contComSts;//통신상태(0=정상, 1=이상...)
        Byte[] contComHbCnt; //Hart Bit count.

        Byte[] dTyp; // FDR device type
        Byte[] dSiz; // FDR device data size

        Byte[] rsv1 = new Byte[13]; //(device 조정 러닝타임)

        Byte[] inpStsTbl = new Byte[12];
        Byte[] outStsTbl = new Byte[12];

        Byte[] dBuf = new Byte[70]; //detail damt buffer.

    }
    class RtsDevSlvV3_Typ1
    {
        UInt16 stsTyp;    //  상태유형

        //  공        통		
        UInt16 chLid;     //  채널ID
        UInt16 runSts;    //  운전상태
        UInt16 intrSts;   //  인터록상태

        //  실재 slave 의 동작중인 memory channel LID이다.
        UInt16 virMcnLid; //virtual channel lid number

        //  slave 제어권을 미리 가져오고 있는 controller 제어채널 ID
        UInt16 ctrAsn;    //  <Silce number>
        UInt32 vStsBmp;   //  <가상_device 로 부터의 정보> SY_SNS_MCN_SUP SET(T) : 전원이 꺼진 경우 RESET(F)
        UInt32 vExtBmp;   //  <가상_device 의 외부입력>

        Byte dTyp;       //FDR device type

        Byte dSiz;       // FDR device data size
        Byte[] posiTc = new Byte[12]; // position detector
        Byte[] pictTc = new Byte[12]; // picture  detector
        Byte[] optiTc = new Byte[12]; // optical optional

        Byte[] dBuf = new Byte[70]; //detail damt buffer.

    }

}
