-- 代役 (stand-in): PCA クラウドのサーバー側データベース (PostgreSQL)。
-- 呼び出し側の SQL が名指す表と列だけを置く。テスト (tests/AccApp.Tests/Server/ServerDatabase.cs) はこのファイルから新しいデータベースを作る。
-- 前半はシステム領域 (public スキーマ)、「-- @area」の行から後はデータ領域ごとのスキーマに作る。

-- サービスユーザー (LoginFirst)。アプリの認証 ID ごとにシステム領域名を持つ
CREATE TABLE Common_Global_ServiceUser (
    UserId varchar(64) NOT NULL,
    Password varchar(64) NOT NULL,
    AppIdForCert varchar(32) NOT NULL,
    SystemAreaName varchar(64) NOT NULL,
    PRIMARY KEY (UserId, AppIdForCert)
);
-- LoginFirst が発行する証明書トークン (Account.CertTokenId)
CREATE TABLE Common_Global_CertToken (
    TokenId varchar(64) PRIMARY KEY,
    UserId varchar(64) NOT NULL
);
-- システムユーザー (ValidateUser、PcaSecurityScope.Enter)
CREATE TABLE Common_Global_SystemUser (
    UserId varchar(64) PRIMARY KEY,
    Password varchar(64) NOT NULL
);
CREATE TABLE Common_Global_AppUnitMap (
    AppId varchar(5) NOT NULL,
    UnitId varchar(64) NOT NULL,
    PRIMARY KEY (AppId, UnitId)
);
CREATE TABLE Common_Unit_DataAreaInfo (
    Name varchar(64) PRIMARY KEY,
    UnitId varchar(64) NOT NULL,
    Status smallint NOT NULL DEFAULT 0,
    CompanyCode varchar(32),
    CompanyName varchar(128),
    CompanyChainId varchar(64),
    CompanyTerm integer,
    CompanyTermStart integer,
    CompanyTermEnd integer,
    DataVersion varchar(16),
    IntegrationId varchar(64)
);

-- @area
CREATE TABLE Common_App_AreaUser (
    Id integer PRIMARY KEY,
    UserId varchar(64) NOT NULL,
    NameCache varchar(64),
    Status smallint NOT NULL DEFAULT 0,
    UpdateTime timestamp NOT NULL
);
-- 領域ユーザーが実行できるプログラム (A250 出納帳入力、A210 出張旅費精算) と、その権限 (view 表示のみ、update 更新も)
CREATE TABLE Common_App_ProgramLevelPerm (
    UserId varchar(64) NOT NULL,
    ProgramId varchar(8) NOT NULL,
    Level varchar(8) NOT NULL CHECK (Level IN ('view', 'update')),
    PRIMARY KEY (UserId, ProgramId)
);
CREATE TABLE Common_Unit_SyncLocal (
    TableName varchar(64) PRIMARY KEY,
    UpdateCount integer NOT NULL,
    Incremental integer NOT NULL,
    UpdateTime timestamp NOT NULL
);
CREATE TABLE Common_Unit_SyncLocalLog (
    TableName varchar(64) NOT NULL,
    CommandType smallint NOT NULL,
    Criteria text NOT NULL,
    UpdateTime timestamp NOT NULL
);
CREATE TABLE Common_Unit_SyncLock (
    UnitId varchar(64) NOT NULL,
    Name varchar(64) NOT NULL,
    UpdateTime timestamp NOT NULL,
    PRIMARY KEY (UnitId, Name)
);
-- GetNewMaxId が払い出した最大 Id
CREATE TABLE Common_Unit_MaxId (
    TableName varchar(64) PRIMARY KEY,
    MaxId integer NOT NULL
);
-- 運用記録 (InsertOpLogs)
CREATE TABLE Common_Unit_OpLog (
    Id serial PRIMARY KEY,
    AppId varchar(32),
    UnitId varchar(64),
    DataAreaName varchar(64),
    UserId varchar(64),
    Level smallint NOT NULL,
    ProgramId varchar(8),
    ProgramName varchar(64),
    Type smallint NOT NULL,
    Summary varchar(256),
    LogTime timestamp NOT NULL
);

CREATE TABLE Comp (
    Id integer PRIMARY KEY,
    StartDate integer NOT NULL,
    EndDate integer NOT NULL,
    KoyomiMode smallint NOT NULL,
    BuManageMode smallint NOT NULL,
    JournalNumberMode smallint NOT NULL,
    JournalNumberCheckMode smallint NOT NULL,
    JournalLockDate integer NOT NULL,
    JournalApprovalMode smallint NOT NULL,
    TaxMode smallint NOT NULL,
    TaxCalcMode smallint NOT NULL,
    TaxRoundMode smallint NOT NULL,
    DefaultKmkAttributePattern integer NOT NULL,
    DataVersion varchar(16) NOT NULL,
    SDODataVersion varchar(16),
    JournalLockJournalClass smallint,
    UpdateTime timestamp NOT NULL
);
CREATE TABLE KmkAttribute (
    Id integer PRIMARY KEY,
    LinkNumber integer NOT NULL,
    GroupType bigint NOT NULL,
    Pattern integer NOT NULL,
    UpdateTime timestamp NOT NULL
);
CREATE TABLE Kmk (
    Id integer PRIMARY KEY,
    KmkAttributeLinkNumber integer NOT NULL,
    Code varchar(16) NOT NULL,
    Name varchar(64) NOT NULL,
    Kana varchar(64),
    DrCrMode smallint NOT NULL,
    DrTaxClassId integer,
    CrTaxClassId integer,
    UseMode smallint NOT NULL,
    DisplayMode smallint NOT NULL,
    TaxCalcMode smallint NOT NULL,
    TaxRoundMode smallint NOT NULL,
    CfPriorityMode smallint NOT NULL,
    DrCfDirectId integer,
    DrFinancingId integer,
    UpdateTime timestamp NOT NULL
);
CREATE TABLE HojoUnion (
    Id integer PRIMARY KEY,
    Code varchar(16) NOT NULL,
    Name varchar(64) NOT NULL,
    Kana varchar(64),
    Address1 varchar(128),
    Address2 varchar(128),
    Tel varchar(32),
    Fax varchar(32)
);
CREATE TABLE Hojo (
    Id integer PRIMARY KEY,
    KmkId integer NOT NULL,
    HojoUnionId integer NOT NULL,
    DrTaxClassId integer,
    CrTaxClassId integer,
    TaxCalcMode smallint NOT NULL,
    TaxRoundMode smallint NOT NULL,
    DrCfDirectId integer,
    UpdateTime timestamp NOT NULL
);
CREATE TABLE Bu (
    Id integer PRIMARY KEY,
    Code varchar(16) NOT NULL,
    Name varchar(64) NOT NULL,
    Kana varchar(64),
    Deletable smallint NOT NULL,
    UpdateTime timestamp NOT NULL
);
CREATE TABLE TaxClass (
    Id integer PRIMARY KEY,
    Code varchar(16) NOT NULL,
    Name varchar(64) NOT NULL,
    Caption varchar(64),
    Rate numeric NOT NULL,
    TargetKmkAttributeId integer NOT NULL,
    StartDate integer NOT NULL,
    EndDate integer NOT NULL,
    RevisedId integer NOT NULL,
    DisplayMode smallint NOT NULL,
    RefGroupType smallint NOT NULL,
    ItemizedDisplayMode smallint NOT NULL,
    PriorId integer,
    UpdateTime timestamp NOT NULL
);
CREATE TABLE MonthRange (
    Id integer PRIMARY KEY,
    Month integer NOT NULL,
    FromDate integer NOT NULL,
    ToDate integer,
    State smallint NOT NULL,
    OrderNumber integer NOT NULL
);
CREATE TABLE Rem (
    Id integer PRIMARY KEY,
    Code varchar(16) NOT NULL,
    Kana varchar(64),
    Name varchar(128) NOT NULL,
    DisplayMode smallint NOT NULL,
    UpdateTime timestamp NOT NULL
);
CREATE TABLE RemEntry (
    RemId integer NOT NULL,
    EntryDrKmkId integer,
    EntryCrKmkId integer
);
CREATE TABLE Auto (
    Id integer PRIMARY KEY,
    Code varchar(16) NOT NULL,
    Name varchar(64) NOT NULL,
    Kana varchar(64),
    UpdateTime timestamp NOT NULL
);
CREATE TABLE AutoEntry (
    AutoId integer NOT NULL,
    LineNumber integer NOT NULL,
    DrBuId integer,
    DrKmkId integer,
    DrHojoId integer,
    DrTaxClassId integer,
    DrMoney numeric NOT NULL,
    CrBuId integer,
    CrKmkId integer,
    CrHojoId integer,
    CrTaxClassId integer,
    CrMoney numeric NOT NULL,
    Summary varchar(256),
    DrTaxCalcMode smallint,
    CrTaxCalcMode smallint,
    PRIMARY KEY (AutoId, LineNumber)
);
CREATE TABLE CashFlowItem (
    Id integer PRIMARY KEY,
    UniqueItemType smallint NOT NULL,
    UpdateTime timestamp NOT NULL
);
CREATE TABLE FinancingItem (
    Id integer PRIMARY KEY,
    UniqueItemType smallint NOT NULL,
    UpdateTime timestamp NOT NULL
);
CREATE TABLE MasterLock (
    AreaUserId integer NOT NULL,
    LockKmkId integer,
    LockBuId integer,
    LockType smallint NOT NULL,
    UpdateTime timestamp NOT NULL
);
CREATE TABLE AccAreaUser (
    Id integer PRIMARY KEY,
    BuId integer,
    AlterRight smallint NOT NULL,
    JournalRestrictionStartDate integer,
    JournalRestrictionEndDate integer
);

CREATE TABLE JournalHeader (
    Id integer PRIMARY KEY,
    Date integer NOT NULL,
    Number integer NOT NULL,
    JournalClass smallint NOT NULL,
    DateClass integer NOT NULL,
    ManageClass smallint NOT NULL,
    State smallint NOT NULL,
    LineTotalCount integer NOT NULL,
    AccProcessDate integer NOT NULL,
    InputDateTime timestamp,
    InputAreaUserId integer CONSTRAINT FK_JournalHeader_InputAreaUserId REFERENCES Common_App_AreaUser (Id),
    InputUserBuId integer,
    DeleteDateTime timestamp,
    DeleteAreaUserId integer,
    DeleteUserBuId integer,
    InputProgramClass smallint NOT NULL,
    InputMode smallint NOT NULL,
    AuxiliaryInputMode smallint NOT NULL,
    InputModuleName varchar(64),
    ApprovalRank smallint NOT NULL,
    ApprovalAreaUserId1 integer,
    ApprovalAreaUserId2 integer,
    ApprovalAreaUserId3 integer,
    ApprovalAreaUserId4 integer,
    ApprovalDateTime1 timestamp,
    ApprovalDateTime2 timestamp,
    ApprovalDateTime3 timestamp,
    ApprovalDateTime4 timestamp,
    OldId integer,
    OrgId integer NOT NULL,
    HsId integer,
    Reserve1 integer,
    Reserve2 integer,
    Reserve3 integer,
    ReserveMoney1 numeric,
    ReserveMoney2 numeric,
    ReserveMoney3 numeric,
    ReserveString1 varchar(64),
    ReserveString2 varchar(128),
    ReserveString3 varchar(256),
    UpdateTime timestamp NOT NULL
);
CREATE TABLE JournalData (
    Id integer PRIMARY KEY,
    JournalHeaderId integer NOT NULL,
    Number integer NOT NULL,
    DrCrMode smallint NOT NULL,
    DateClass integer NOT NULL,
    ManageClass smallint NOT NULL,
    State smallint NOT NULL,
    LineNumber integer NOT NULL,
    TaxCalcMode smallint NOT NULL,
    BuId integer CONSTRAINT FK_JournalData_BuId REFERENCES Bu (Id),
    KmkId integer CONSTRAINT FK_JournalData_KmkId REFERENCES Kmk (Id),
    HojoId integer CONSTRAINT FK_JournalData_HojoId REFERENCES Hojo (Id),
    TaxClassId integer CONSTRAINT FK_JournalData_TaxClassId REFERENCES TaxClass (Id),
    TaxKmkId integer CONSTRAINT FK_JournalData_TaxKmkId REFERENCES Kmk (Id),
    Money numeric NOT NULL,
    TaxMoney numeric NOT NULL,
    TaxOrgMoney numeric NOT NULL,
    NonVanishMoney numeric NOT NULL,
    MatchLineNumber integer NOT NULL,
    MatchBuId integer CONSTRAINT FK_JournalData_MatchBuId REFERENCES Bu (Id),
    MatchKmkId integer CONSTRAINT FK_JournalData_MatchKmkId REFERENCES Kmk (Id),
    MatchHojoId integer CONSTRAINT FK_JournalData_MatchHojoId REFERENCES Hojo (Id),
    MatchTaxClassId integer CONSTRAINT FK_JournalData_MatchTaxClassId REFERENCES TaxClass (Id),
    MatchTaxKmkId integer CONSTRAINT FK_JournalData_MatchTaxKmkId REFERENCES Kmk (Id),
    MatchTaxMoney numeric NOT NULL,
    MatchTaxOrgMoney numeric NOT NULL,
    Stamp smallint NOT NULL,
    FundTransferState smallint NOT NULL,
    BankTransferState smallint NOT NULL,
    CfFundTradeMode smallint NOT NULL,
    CfPLTradeMode smallint NOT NULL,
    CfAutoCalcTaxMode smallint NOT NULL,
    FinancingTradeMode smallint NOT NULL,
    Reserve1 integer,
    Reserve2 integer,
    Reserve3 integer,
    DrCrMatchNumber integer,
    UpdateTime timestamp NOT NULL
);
CREATE TABLE JournalRem (
    Id integer PRIMARY KEY,
    JournalHeaderId integer NOT NULL,
    LineNumber integer NOT NULL,
    Number1 varchar(6),
    Number2 varchar(23),
    LabelId integer,
    LabelString varchar(30),
    Summary varchar(256),
    UpdateTime timestamp NOT NULL
);
CREATE TABLE DateZan (
    Id integer PRIMARY KEY,
    Date integer NOT NULL,
    JournalClass smallint NOT NULL,
    DateClass integer NOT NULL,
    ManageClass smallint NOT NULL,
    BuId integer,
    KmkId integer NOT NULL,
    HojoId integer,
    TaxClassId integer,
    DrMoney numeric NOT NULL,
    CrMoney numeric NOT NULL,
    DrTaxMoney numeric NOT NULL,
    CrTaxMoney numeric NOT NULL,
    HsId integer,
    CombinationMode smallint NOT NULL,
    UpdateTime timestamp NOT NULL
);
-- 月別自動付番カウンタ (BuId が NULL の行は全社、ほかは部門別)
CREATE TABLE JournalNumber (
    BuId integer,
    Month1 integer NOT NULL DEFAULT 0,
    Month2 integer NOT NULL DEFAULT 0,
    Month3 integer NOT NULL DEFAULT 0,
    Month4 integer NOT NULL DEFAULT 0,
    Month5 integer NOT NULL DEFAULT 0,
    Month6 integer NOT NULL DEFAULT 0,
    Month7 integer NOT NULL DEFAULT 0,
    Month8 integer NOT NULL DEFAULT 0,
    Month9 integer NOT NULL DEFAULT 0,
    Month10 integer NOT NULL DEFAULT 0,
    Month11 integer NOT NULL DEFAULT 0,
    Month12 integer NOT NULL DEFAULT 0,
    UpdateTime timestamp NOT NULL
);
