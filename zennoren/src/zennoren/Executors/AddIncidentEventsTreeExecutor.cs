/*
 * Builds an event tree under an incident, picking its shape from the incident type and the
 * substance of the incident's object. Liquids split on whether their temperature t reaches Tvsp,
 * and gases split on whether they are liquified. execute picks one AddTreeFor builder, and each
 * builder hangs a CInstantIgnitionBranching off the incident. Later-ignition, cloud, explosion,
 * flash, fire and safety nodes are then added by class name through IObjectExtentions, on the
 * AddBranch side or the negative side. The duplicate helpers link a new node back to an earlier
 * one through SourceObject, so the same outcome can appear under two branches.
 */
namespace zennoren.Executors
{
    using zennoren.BaseClasses;
    using zennoren.BaseClasses.Apparates;
    using zennoren.Executors.ObjectExtentions;
    using telrara.Executors;
    using zennoren.Objects;
    using System;
    using zennoren.BaseClasses.Incidents;
    using telrara.Objects;
    using zennoren.BaseClasses.TreeEvents;

    /// <summary>
    /// Executor for ADDINCIDENTEVENTSTREE queries; it reads the "Incident" parameter and adds nodes
    /// beneath it, and sets no result parameters on the query.
    /// </summary>
    public class AddIncidentEventsTreeExecutor : CExecutor
    {
        public override void initialize()
        {
            base.initialize();
            addOperationCode((int)zennoren.Info.ZennoRenQueryCode.ADDINCIDENTEVENTSTREE);
        }
        public override bool isCreatable()
        {
            return true;
        }
        /// <summary>
        /// Dispatch order: external incidents get only a fire sphere; otherwise the substance is
        /// tested as liquid, then gas, then dust, and the liquid and gas paths return once their
        /// tree is built.
        /// </summary>
        public override void execute(IQuery query)
        {
            if (query == null)
                return;

            IIncident incident = query.getParameter<IIncident>("Incident");

            // External incidents skip substance analysis and get a single CFireSphereEvent branch.
            if (incident is IExternalIncident)
            {
                IObjectExtentions.AddBranch(incident, "CFireSphereEvent");
                return;
            }

            // The dust check further down is reached only when the substance is neither a liquid
            // nor a gas, because both of those paths return or throw.
            IObjectWithSubstance objectWithSubstance = incident.getObjectCast<IObjectWithSubstance>();
            ILiquid liquid = objectWithSubstance.Substance as ILiquid;

            if (liquid != null)
            {
                // t is the working temperature: it comes from the object itself when it is a
                // magistral, otherwise from the related technological apparatus, and any other
                // object kind throws NotImplementedException.
                double t;
                
                IMagistralLiquid magistralLiquid = objectWithSubstance as IMagistralLiquid;
                if (magistralLiquid != null)
                    t = magistralLiquid.t;
                else
                {
                    ITechApparateLiquid techApparateLiquid = objectWithSubstance.getObjectCast<ITechApparateLiquid>();
                    if (techApparateLiquid != null)
                        t = techApparateLiquid.t;
                    else throw new NotImplementedException();
                }


                // Example: t = 40 with Tvsp = 28 builds the explosion tree, while t = 20 builds
                // the burnable-liquid tree.
                if (t >= liquid.Tvsp) //liquid can explode (if vapor is burnable)
                {
                    AddTreeForExplosionLiquid(objectWithSubstance, incident, liquid);
                    return;
                }
                else
                {
                    AddTreeForBurnableLiquid(objectWithSubstance, incident);
                    return;
                }
            }
            else
            {
                IGas gas = objectWithSubstance.Substance as IGas;
                if (gas != null)
                {
                    ITechApparateGas techApparateGas = objectWithSubstance.getObjectCast<ITechApparateGas>();
                    // Gas state comes from the technological apparatus if one is found, else from
                    // a magistral; with neither, NotImplementedException is thrown.
                    EGasState gasState;
                    if (techApparateGas == null)
                    {
                        IMagistralGas magistralGas = objectWithSubstance as IMagistralGas;
                        if (magistralGas == null)
                            throw new NotImplementedException();
                        gasState = magistralGas.GasState;
                    }
                    else
                        gasState = techApparateGas.GasState;
                    if (gasState == EGasState.Liquified)
                    {
                        // Ammonia handling applies only when the factory flag is on and the
                        // lowercased substance name starts with the Russian word for ammonia;
                        // every other liquified gas uses the generic tree.
                        if (_model.getFirstObject<IFactory>().IsUseSpecificsOfAmmonia && gas.SubstanceName.ToLower().StartsWith("аммиак"))
                        {
                            AddTreeForLiquifiedAmmonia(objectWithSubstance, incident, gas);
                            return;
                        }
                        else
                        {
                            AddTreeForLiquifiedGas(objectWithSubstance, incident, gas);
                            return;
                        }
                    }
                    else
                    {
                        // Any gas state other than Liquified is handled as dry gas.
                        AddTreeForDryGas(objectWithSubstance, incident, gas);
                        return;
                    }
                }
            }

            IDust dust = objectWithSubstance.Substance as IDust;
            if (dust != null)
            {
                AddTreeForDust(objectWithSubstance, incident, dust);
            }
        }
        /// <summary>
        /// Overload for callers that do not need the created burner nodes.
        /// </summary>
        private void AddBurners(IObject parent, bool isUnderGround, bool toPositiveBranch = true)
        {
            IObject verticalBurner, horizontalBurner;
            AddBurners(parent, isUnderGround, out verticalBurner, out horizontalBurner, toPositiveBranch);
        }
        /// <summary>
        /// Underground objects get only a vertical burner placed straight on parent, and
        /// horizontalBurner comes back null. Above ground, a CBurnerTypeBranching is inserted with
        /// the horizontal burner on its AddBranch side and the vertical burner on its negative
        /// side. toPositiveBranch chooses the side of parent that receives the first node.
        /// </summary>
        private void AddBurners(IObject parent, bool isUnderGround, out IObject verticalBurner, out IObject horizontalBurner, bool toPositiveBranch = true)
        {
            if (isUnderGround)
            {
                verticalBurner = IObjectExtentions.AddBranch(parent, "CVerticalBurnerEvent", toPositiveBranch);
                horizontalBurner = null;
            }
            else
            {
                IObject burnerTypeBranching = IObjectExtentions.AddBranch(parent, "CBurnerTypeBranching", toPositiveBranch);
                horizontalBurner = IObjectExtentions.AddBranch(burnerTypeBranching, "CHorizontalBurnerEvent");
                verticalBurner = IObjectExtentions.AddToNegativeBranch(burnerTypeBranching, "CVerticalBurnerEvent");
            }
        }
        /// <summary>
        /// Mirrors the AddBurners layout, but each burner is added as a duplicate class linked to
        /// the matching earlier burner. When a source is null, the plain event class is used
        /// instead, and SourceObject is assigned only when the created node implements
        /// ITreeEventDuplicate.
        /// </summary>
        private void AddBurnerDuplicates(IObject parent, bool isUnderGround, IObject verticalBurnerSource, IObject horizontalBurnerSource, bool toPositiveBranch = true)
        {
            string verticalBurnerClassName = verticalBurnerSource == null ? "CVerticalBurnerEvent" : "CVerticalBurnerEventDuplicate";
            string horizontalBurnerClassName = horizontalBurnerSource == null ? "CHorizontalBurnerEvent" : "CHorizontalBurnerEventDuplicate";
            if (isUnderGround)
            {
                ITreeEventDuplicate item = IObjectExtentions.AddBranch(parent, verticalBurnerClassName, toPositiveBranch) as ITreeEventDuplicate;
                if (item != null)
                    item.SourceObject = verticalBurnerSource as ITreeEvent;
            }
            else
            {
                IObject burnerTypeBranching = IObjectExtentions.AddBranch(parent, "CBurnerTypeBranching", toPositiveBranch);

                ITreeEventDuplicate horizontalBurnerNode = IObjectExtentions.AddBranch(burnerTypeBranching, horizontalBurnerClassName) as ITreeEventDuplicate;
                if (horizontalBurnerNode != null)
                    horizontalBurnerNode.SourceObject = horizontalBurnerSource as ITreeEvent;

                ITreeEventDuplicate verticalBurnerNode = IObjectExtentions.AddToNegativeBranch(burnerTypeBranching, verticalBurnerClassName) as ITreeEventDuplicate;
                if (verticalBurnerNode != null)
                    verticalBurnerNode.SourceObject = verticalBurnerSource as ITreeEvent;
            }
        }
        /// <summary>
        /// Same rule for a single liquid fire: with a source it adds CLiquidFireEventDuplicate
        /// linked to that source, and without one it adds a plain CLiquidFireEvent.
        /// </summary>
        private void AddLiquidFireDuplicate(IObject parent, IObject liquidFireSource, bool toPositiveBranch = true)
        {
            string className = liquidFireSource == null ? "CLiquidFireEvent" : "CLiquidFireEventDuplicate";
            ITreeEventDuplicate item = IObjectExtentions.AddBranch(parent, className, toPositiveBranch) as ITreeEventDuplicate;
            if (item != null)
                item.SourceObject = liquidFireSource as ITreeEvent;
        }
        /// <summary>
        /// Adds a CExplosionBranching with explosion on its AddBranch side and flash on its
        /// negative side; it is used both at instant ignition and under cloud branches.
        /// </summary>
        private void AddExplosionAndFlash(IObject parent)
        {
            IObject explosionBranching = IObjectExtentions.AddBranch(parent, "CExplosionBranching");
            IObjectExtentions.AddBranch(explosionBranching, "CExplosionEvent");
            IObjectExtentions.AddToNegativeBranch(explosionBranching, "CFlashEvent");
        }
        /// <summary>
        /// Tree for a liquid at or above Tvsp. Instant ignition yields burners, a fire sphere or a
        /// liquid fire. Later ignition may add a cloud with explosion and flash, then a liquid
        /// fire, and it always ends with a safety outcome.
        /// </summary>
        private void AddTreeForExplosionLiquid(IObjectWithSubstance objectWithSubstance, IIncident incident, ILiquid liquid)
        {
            IObject instantIgnitionBranching = IObjectExtentions.AddBranch(incident, "CInstantIgnitionBranching");

            // Holds the instant liquid fire so the later fire can be a duplicate of it; it stays
            // null on the burner and fire-sphere paths, which makes the later fire a plain
            // CLiquidFireEvent.
            IObject liquidFire = null;
            bool isHaveToInsertBurner = false;

            IDepressurizationIncident depressurizationIncident = incident as IDepressurizationIncident;
            // Burners apply only when a pipe, flexible connection, magistral or pump is
            // depressurized and the hole diameter d times the square root of 5 does not exceed the
            // object's diameter; pipes and flexible connections also need supply by pressure.
            // Example: d = 10 gives about 22.36, so a pipe with d = 25 qualifies and one with d =
            // 20 does not. Each check can only set the flag, so any single match is enough.
            if (depressurizationIncident != null)
            {
                //поломка на технологическом трубопроводе
                IPipelineLiquid techPipelineLiquid = objectWithSubstance as IPipelineLiquid;
                if (techPipelineLiquid != null)
                {
                    if (techPipelineLiquid.SupplyMethod == ESupplyMethod.ByPressure)
                    {
                        if (depressurizationIncident.d * Math.Sqrt(5) <= techPipelineLiquid.d)
                            isHaveToInsertBurner = true;
                    }
                }
                //поломка на гибком соединении
                IFlexibleConnectionLiquid flexibleConnectionLiquid = objectWithSubstance as IFlexibleConnectionLiquid;
                if (flexibleConnectionLiquid != null)
                {
                    if (flexibleConnectionLiquid.SupplyMethod == ESupplyMethod.ByPressure)
                    {
                        if (depressurizationIncident.d * Math.Sqrt(5) <= flexibleConnectionLiquid.D)
                            isHaveToInsertBurner = true;
                    }
                }
                //поломка на магистральном трубопроводе
                IMagistral magistralPipeline = objectWithSubstance as IMagistral;
                if (magistralPipeline != null)
                {
                    if (depressurizationIncident.d * Math.Sqrt(5) <= magistralPipeline.D)
                        isHaveToInsertBurner = true;
                }
                //поломка на насосе
                IPumper pumper = objectWithSubstance as IPumper;
                if (pumper != null)
                {
                    if (depressurizationIncident.d * Math.Sqrt(5) <= pumper.OutletDiameter)
                        isHaveToInsertBurner = true;
                }
            }

            if (isHaveToInsertBurner)
            {
                CBoolProperty isUnderGround = objectWithSubstance.getProperty("IsUnderGround") as CBoolProperty;
                // A missing IsUnderGround property is treated as above ground.
                bool isUnderGroundBool = isUnderGround != null && isUnderGround.getValue();
                AddBurners(instantIgnitionBranching, isUnderGroundBool);
            }
            else
            {
                bool isFireSphereAdded = false;
                // A fire sphere needs a destruction incident on a tank whose technological
                // temperature t exceeds Tkip; a tank that is not an ITechApparateLiquid never gets
                // one here.
                if (incident is IDestructionIncident && objectWithSubstance is ITank)
                {
                    ITechApparateLiquid techTank = objectWithSubstance as ITechApparateLiquid;
                    if (techTank != null && techTank.t > liquid.Tkip)
                    {
                        IObjectExtentions.AddBranch(instantIgnitionBranching, "CFireSphereEvent");
                        isFireSphereAdded = true;
                    }
                }
                if (!isFireSphereAdded)
                    liquidFire = IObjectExtentions.AddBranch(instantIgnitionBranching, "CLiquidFireEvent");
            }

            // Later ignition always sits on the negative side of instant ignition, whichever
            // outcome the other side holds.
            IObject laterIgnitionBranching = IObjectExtentions.AddToNegativeBranch(instantIgnitionBranching, "CLaterIgnitionBranching");

            IObject cloudBranching = null;
            IClimate climate = incident.getObjectCast<IClimate>();
            // A cloud forms only when WindlessPercent is above zero and either M is 29 or more or
            // the factory's IsCloudFormationIfVaporLighterThanAir flag is set.
            if (climate.WindlessPercent > 0)
            {
                if (liquid.M >= 29 || _model.getFirstObject<IFactory>().IsCloudFormationIfVaporLighterThanAir)
                {
                    cloudBranching = IObjectExtentions.AddBranch(laterIgnitionBranching, "CCloudBranching");
                    AddExplosionAndFlash(cloudBranching);
                }
            }
            // With a cloud, its AddBranch side already holds explosion and flash, so the fire goes
            // on its negative side; without one, the fire hangs directly off later ignition.
            if (cloudBranching != null)
                AddLiquidFireDuplicate(cloudBranching, liquidFire, false);
            else
                AddLiquidFireDuplicate(laterIgnitionBranching, liquidFire);

            IObjectExtentions.AddToNegativeBranch(laterIgnitionBranching, "CSafetyEvent");
        }
        /// <summary>
        /// Tree for a liquid below Tvsp; no cloud branch is built, and the burner test is the same
        /// diameter rule as in AddTreeForExplosionLiquid.
        /// </summary>
        private void AddTreeForBurnableLiquid(IObjectWithSubstance objectWithSubstance, IIncident incident)
        {
            IObject instantIgnitionBranching = IObjectExtentions.AddBranch(incident, "CInstantIgnitionBranching");
            bool isHaveToInsertBurner = false;

            IDepressurizationIncident depressurizationIncident = incident as IDepressurizationIncident;
            if (depressurizationIncident != null)
            {
                //поломка на технологическом трубопроводе
                IPipelineLiquid techPipelineLiquid = objectWithSubstance as IPipelineLiquid;
                if (techPipelineLiquid != null)
                {
                    if (techPipelineLiquid.SupplyMethod == ESupplyMethod.ByPressure)
                    {
                        if (depressurizationIncident.d * Math.Sqrt(5) <= techPipelineLiquid.d)
                            isHaveToInsertBurner = true;
                    }
                }
                //поломка на гибком соединении
                IFlexibleConnectionLiquid flexibleConnectionLiquid = objectWithSubstance as IFlexibleConnectionLiquid;
                if (flexibleConnectionLiquid != null)
                {
                    if (flexibleConnectionLiquid.SupplyMethod == ESupplyMethod.ByPressure)
                    {
                        if (depressurizationIncident.d * Math.Sqrt(5) <= flexibleConnectionLiquid.D)
                            isHaveToInsertBurner = true;
                    }
                }
                //поломка на магистральном трубопроводе
                IMagistral magistralPipeline = objectWithSubstance as IMagistral;
                if (magistralPipeline != null)
                {
                    if (depressurizationIncident.d * Math.Sqrt(5) <= magistralPipeline.D)
                        isHaveToInsertBurner = true;
                }
                //поломка на насосе
                IPumper pumper = objectWithSubstance as IPumper;
                if (pumper != null)
                {
                    if (depressurizationIncident.d * Math.Sqrt(5) <= pumper.OutletDiameter)
                        isHaveToInsertBurner = true;
                }
            }

            CBoolProperty isUnderGround;
            // With burners at instant ignition there is no earlier liquid fire, so later ignition
            // gets a plain CLiquidFireEvent; otherwise the later fire duplicates the instant one.
            if (isHaveToInsertBurner)
            {
                    isUnderGround = objectWithSubstance.getProperty("IsUnderGround") as CBoolProperty;
                    bool isUnderGroundBool = isUnderGround != null && isUnderGround.getValue();
                    AddBurners(instantIgnitionBranching, isUnderGroundBool);
                    IObject laterIgnitionBranching = IObjectExtentions.AddToNegativeBranch(instantIgnitionBranching, "CLaterIgnitionBranching");
                    IObjectExtentions.AddBranch(laterIgnitionBranching, "CLiquidFireEvent");
                    IObjectExtentions.AddToNegativeBranch(laterIgnitionBranching, "CSafetyEvent");
                }
                else
                {
                    IObject liquidFire = IObjectExtentions.AddBranch(instantIgnitionBranching, "CLiquidFireEvent");
                    IObject laterIgnitionBranching = IObjectExtentions.AddToNegativeBranch(instantIgnitionBranching, "CLaterIgnitionBranching");
                    AddLiquidFireDuplicate(laterIgnitionBranching, liquidFire);
                    IObjectExtentions.AddToNegativeBranch(laterIgnitionBranching, "CSafetyEvent");
                }
        }
        /// <summary>
        /// Liquified-gas tree, where burners need no diameter check. Any depressurization gets
        /// them, as does an object that is a pipeline, magistral, fuel station section, gas
        /// flexible connection or pump. Other destruction incidents get a fire sphere, and anything
        /// else leaves the AddBranch side of instant ignition empty.
        /// </summary>
        private void AddTreeForLiquifiedGas(IObjectWithSubstance objectWithSubstance, IIncident incident, IGas liquifiedGas)
        {
            IObject instantIgnitionBranching = IObjectExtentions.AddBranch(incident, "CInstantIgnitionBranching");

            if (incident is IDepressurizationIncident || objectWithSubstance is IPipeline ||
                objectWithSubstance is IMagistral || objectWithSubstance is IFuelStationSection ||
                objectWithSubstance is IFlexibleConnectionGas || objectWithSubstance is IPumper)
            {
                //горелки
                CBoolProperty isUnderGround = objectWithSubstance.getProperty("IsUnderGround") as CBoolProperty;
                bool isUnderGroundBool = isUnderGround != null && isUnderGround.getValue();
                AddBurners(instantIgnitionBranching, isUnderGroundBool);
            }
            else if (incident is IDestructionIncident)
                IObjectExtentions.AddBranch(instantIgnitionBranching, "CFireSphereEvent");
                
            IObject laterIgnitionBranching = IObjectExtentions.AddToNegativeBranch(instantIgnitionBranching, "CLaterIgnitionBranching");

            IObject cloudBranching = null;
            IClimate climate = incident.getObjectCast<IClimate>();
            if (climate.WindlessPercent > 0)
            {
                if (liquifiedGas.M >= 29 || _model.getFirstObject<IFactory>().IsCloudFormationIfVaporLighterThanAir)
                {
                    cloudBranching = IObjectExtentions.AddBranch(laterIgnitionBranching, "CCloudBranching");
                    AddExplosionAndFlash(cloudBranching);
                }
            }
            // The later fire here is always a plain CLiquidFireEvent, placed on the cloud's
            // negative side when a cloud exists.
            if (cloudBranching != null)
                IObjectExtentions.AddToNegativeBranch(cloudBranching, "CLiquidFireEvent");
            else
                IObjectExtentions.AddBranch(laterIgnitionBranching, "CLiquidFireEvent");

            IObjectExtentions.AddToNegativeBranch(laterIgnitionBranching, "CSafetyEvent");
        }
        /// <summary>
        /// The ammonia tree has no burners, fire spheres or clouds: instant ignition gives a liquid
        /// fire, later ignition gives a duplicate of it, and then a safety outcome follows.
        /// </summary>
        private void AddTreeForLiquifiedAmmonia(IObjectWithSubstance objectWithSubstance, IIncident incident, IGas liquifiedGas)
        {
            IObject instantIgnitionBranching = IObjectExtentions.AddBranch(incident, "CInstantIgnitionBranching");
            IObject liquidFire = IObjectExtentions.AddBranch(instantIgnitionBranching, "CLiquidFireEvent");
            IObject laterIgnitionBranching = IObjectExtentions.AddToNegativeBranch(instantIgnitionBranching, "CLaterIgnitionBranching");

            AddLiquidFireDuplicate(laterIgnitionBranching, liquidFire);

            IObjectExtentions.AddToNegativeBranch(laterIgnitionBranching, "CSafetyEvent");
        }
        /// <summary>
        /// Dry-gas tree, using the same burner rule as the liquified-gas tree; without burners,
        /// instant ignition gives explosion and flash. A later-ignition node is created only when a
        /// cloud forms or burners exist. With neither, safety goes straight onto the negative side
        /// of instant ignition.
        /// </summary>
        private void AddTreeForDryGas(IObjectWithSubstance objectWithSubstance, IIncident incident, IGas gas)
        {
            bool isHaveToInsertBurner = incident is IDepressurizationIncident || objectWithSubstance is IPipeline ||
                objectWithSubstance is IMagistral || objectWithSubstance is IFuelStationSection ||
                objectWithSubstance is IFlexibleConnectionGas || objectWithSubstance is IPumper;
            // Read once up front because both the instant burners and their later duplicates need
            // the same underground choice.
            CBoolProperty isUnderGround = objectWithSubstance.getProperty("IsUnderGround") as CBoolProperty;
            bool isUnderGroundBool = isUnderGround != null && isUnderGround.getValue();
            
            IObject instantIgnitionBranching = IObjectExtentions.AddBranch(incident, "CInstantIgnitionBranching");

            // Receive the instant burners so the later ones can be linked to them. The horizontal
            // one stays null for underground objects, whose layout uses only the vertical burner.
            IObject verticalBurnerSource = null;
            IObject horizontalBurnerSource = null;
            if (isHaveToInsertBurner)
                AddBurners(instantIgnitionBranching, isUnderGroundBool, out verticalBurnerSource, out horizontalBurnerSource);
            else
                AddExplosionAndFlash(instantIgnitionBranching);

            IObject laterIgnition = null;
            IObject cloudBranching = null;
            IClimate climate = incident.getObjectCast<IClimate>();
            if (climate.WindlessPercent > 0)
            {
                if (gas.M >= 29 || _model.getFirstObject<IFactory>().IsCloudFormationIfVaporLighterThanAir)
                {
                    laterIgnition = IObjectExtentions.AddToNegativeBranch(instantIgnitionBranching, "CLaterIgnitionBranching");
                    cloudBranching = IObjectExtentions.AddBranch(laterIgnition, "CCloudBranching");
                    AddExplosionAndFlash(cloudBranching);
                }
            }
            // With a cloud, burner duplicates take the cloud's negative side, since its other side
            // holds explosion and flash; without burners, a safety outcome takes that side
            // instead. Later ignition then ends with safety.
            if (cloudBranching != null)
            {
                if (isHaveToInsertBurner)
                {
                    AddBurnerDuplicates(cloudBranching, isUnderGroundBool, verticalBurnerSource, horizontalBurnerSource, false); 
                }
                else
                    IObjectExtentions.AddToNegativeBranch(cloudBranching, "CSafetyEvent");
                IObjectExtentions.AddToNegativeBranch(laterIgnition, "CSafetyEvent");
            }
            else
            {
                // No cloud: burner duplicates go on the AddBranch side of a later-ignition node,
                // followed by safety on its negative side.
                if (isHaveToInsertBurner)
                {
                    if (laterIgnition == null)
                        laterIgnition = IObjectExtentions.AddToNegativeBranch(instantIgnitionBranching, "CLaterIgnitionBranching");
                    AddBurnerDuplicates(laterIgnition, isUnderGroundBool, verticalBurnerSource, horizontalBurnerSource, true);
                    IObjectExtentions.AddToNegativeBranch(laterIgnition, "CSafetyEvent");
                }
                else
                    IObjectExtentions.AddToNegativeBranch(instantIgnitionBranching, "CSafetyEvent");
            }
        }
        private void AddTreeForDust(IObjectWithSubstance objectWithSubstance, IIncident incident, IDust dust)
        {
        }
    }
}
