-- Template of the channel database (MgrDatabase.sdf), in SQL Server Compact's dialect: the tables and columns
-- MgrDatabase's statements use. Embedded as WELTETIX.TV.Channels.MgrDatabase.sdf; the SQL CE replacement
-- (stubs/SqlServerCe) makes the database from this script when DatabaseHelper first opens the copy.
CREATE TABLE Version (Major int NOT NULL, Minor int NOT NULL);
CREATE TABLE TunerParameter (Id int IDENTITY PRIMARY KEY NOT NULL, Type int, Frequency int, VideoStandard int,
  Polarisation int, SymbolRate int, OuterFecRate int, Modulation int, OuterFecMethod int, Bandwidth int,
  ServiceId int, NetworkId int, TransportStreamId int, SourceId int, PmtPid int, PcrPid int, ServiceType int,
  TeletextCache ntext, StreamCount int, StreamInfo ntext, CountryCode int, MajorChannelNo int, MinorChannelNo int,
  UniqueKey nvarchar(255), Name nvarchar(255), Scrambled int);
CREATE TABLE VirtualChannels (Id int IDENTITY PRIMARY KEY NOT NULL, DisplayName nvarchar(255),
  VirtualName nvarchar(255), MajorChannelNo int, MinorChannelNo int, ParentalType int, ParentalValue int,
  Rating int, [Statistics] ntext, Type int, Available int);
CREATE TABLE VirtualChannelTunerParamMap (Id int IDENTITY PRIMARY KEY NOT NULL, TunerParamId int,
  VirtualChannelId int, DeviceCfg nvarchar(255), AntennaCfg nvarchar(255), Quality int, Strength int, State int);
CREATE TABLE ChannelLists (Id int IDENTITY PRIMARY KEY NOT NULL, DisplayName nvarchar(255), Type int);
CREATE TABLE ChannelListVirtualChannelsMap (Id int IDENTITY PRIMARY KEY NOT NULL, ChannelListId int,
  VirtualChannelId int, [Index] int);
