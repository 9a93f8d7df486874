-- Stand-in of Pohoda and its XGate gateway on PostgreSQL: the tables that SelvaLia and the gateway
-- stand-in read and write, in schema dbo. Every unit database and the gateway's own database
-- ("xgate") hold them all. Loading it again starts them empty.
set client_min_messages = warning;
drop schema if exists dbo cascade;
create schema dbo;
set search_path = dbo;

-- Pohoda: the app's settings, stock items, stock movements, receipts and their lines.
create table VTbFBConf (ID serial primary key, VPrKey varchar(50) not null, VPrValue text, VPrUse int not null default 1);
create table SKz (ID serial primary key, Nazev varchar(100) not null, MJ varchar(10), Hmotnost numeric not null default 0,
  VPrObalVych boolean not null default false, VPrObalPocet int not null default 0, VPrKodSarze varchar(10));
create table SKzPoh (ID serial primary key, RefSKz int not null references SKz, VCislo varchar(30), PohPMJ numeric not null);
create table SKPP (ID serial primary key, Datum date not null, Cislo varchar(20) not null, Text varchar(100));
create table SKPPpol (ID serial primary key, RefAg int not null references SKPP, RefSKz int not null references SKz,
  Mnozstvi numeric not null, VCislo varchar(30), VPrPHUser varchar(100), VPrVahaBrutto numeric, VPrRefSKzObal int, VPrPocetObal int);

-- XGate: the print queue, the users and the logs sent by the devices.
create table XGTisk (ID serial primary key, RefAg int not null references SKPP, Sestava int not null, Tiskarna varchar(100) not null, Kopie int not null);
create table XGUzivatel (ID serial primary key, CeleJmeno varchar(100) not null, PIN varchar(20), NFC varchar(50));
create table XGLog (ID serial primary key, Zarizeni varchar(100), Cas timestamp not null, Text text);
